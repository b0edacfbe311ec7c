/*
 * Prepares a replay. It translates dose index 0 into a segment of the replayed file and narrows it
 * to the analysis window if the first dose's phase timing uses segment analysis. It stores the
 * segment on the file replayer, then picks Replay mode if the replayer option is available and
 * Dispatch mode otherwise.
 */
using WelviNia;
using Branelor.Multiwell.Settings;
using Branelor.Tools;
using VelvaVia;
using System;
using DispatcherBase = WelviNia.DispatcherBase;

namespace Branelor.Multiwell.ScreenControls
{
    internal class SetReplaySegment : ExperimentPrepareAction
    {
        private readonly FileReplayerDataSource dataSource;
        private readonly CompoundCollectionConfigurator ccc;
        private readonly MultiwellSettings settings;

        public SetReplaySegment(FileReplayerDataSource dataSource, CompoundCollectionConfigurator ccc, MultiwellSettings settings)
        {
            this.dataSource = dataSource;
            this.ccc = ccc;
            this.settings = settings;
        }

        public override System.Threading.Tasks.Task<ResultTuple> PrepareForStart()
        {
            DispatcherBase.RegionOfInterest roi0 = GetReplayerSegment(0);
            // The segment is narrowed before it is assigned, so the replayer receives only the
            // final window.
            roi0 = ApplyAnalysisSegmentToReplayDose(roi0);
            dataSource.ReplaySegment = roi0;
            if (ReplayerControl.HasReplayerOption())
                dataSource.ReplayMode = FileReplayerDataSource.enReplayMode.Replay;
            else
                dataSource.ReplayMode = FileReplayerDataSource.enReplayMode.Dispatch;

            return System.Threading.Tasks.Task.FromResult(ResultTuple.CreateOkTuple());
        }

        private DispatcherBase.RegionOfInterest GetReplayerSegment(int doseIndex)
        {
            return ccc.TranslateDoseIndexToReplayerSegment(dataSource.DoseSegments, doseIndex);
        }

        private DispatcherBase.RegionOfInterest ApplyAnalysisSegmentToReplayDose(DispatcherBase.RegionOfInterest replaySegment)
        {
            // Only the phase timing of dose index 0 is used, matching the segment taken for dose
            // 0.
            PhaseTimingSettings phaseTiming = settings.ExperimentSettings.GetPhaseTimingForDoseIndex(0);
            if (phaseTiming.AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Segment)
            {
                // The window starts at the analysis offset inside the segment, and its end is
                // clipped to the segment end. For example, a segment 1000–5000 with offset 500 and
                // duration 4000 gives 1500–5000.
                long analysisStart = replaySegment.From + phaseTiming.TestPhaseAnalysisStart;
                long analysisEnd = analysisStart + phaseTiming.TestPhaseAnalysisDuration;
                analysisEnd = Math.Min(analysisEnd, replaySegment.To);
                replaySegment.From = analysisStart;
                replaySegment.To = analysisEnd;
            }
            return replaySegment;
        }
    }
}
