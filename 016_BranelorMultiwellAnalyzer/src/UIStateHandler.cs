/*
 * Turns application events (import, save, clear, analysis, per-instrument progress) into task
 * states on two panels: the file controls panel and the analysis graph panel. Each analysis
 * instrument is mapped onto a task value of the nested enTask enum before the graph panel is
 * called. Only enabling or disabling the graph panel is marshalled to that panel's UI thread;
 * every other call goes straight to the panels on the caller's thread.
 */
using System;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.Settings;
using Branelor.MultiwellAnalyzer.Panels;

namespace Branelor.MultiwellAnalyzer
{
    public class UIStateHandler
    {
        /// <summary>
        /// Both panels are stored as given, with no null check, and are used by every later call.
        /// </summary>
        public UIStateHandler(PanelFileControls fileControls, PanelAnalysisGraph analysisGraph)
        {
            this.panelFileControls = fileControls;
            this.panelAnalysisGraph = analysisGraph;
        }

        /// <summary>
        /// Puts back the Import button and the graph that FileImportRunning changed.
        /// </summary>
        public void FileImportCancelled()
        {
            this.EnableAnalysisGraph(true);
            this.panelFileControls.SetTaskState(enTask.Import, enTaskState.Idle);
        }

        public void FileImportRunning()
        {
            this.panelFileControls.SetTaskState(enTask.Import, enTaskState.Active);
            this.EnableAnalysisGraph(false);
        }
            
        /// <summary>
        /// Leaves the Import task Active; Idle is what returns it to Idle.
        /// </summary>
        public void FileImportFinished()
        {
            this.EnableAnalysisGraph(true);
        }

        //Here should go the thing that change when files exist : Save enabled, clear enabled
        public void Idle(bool filesPresent, bool anyModifiedSettings)
        {
            // Import is always reset. When no files are present, Clear, Save, Analyze and the
            // graph keep whatever state they had before.
            this.panelFileControls.SetTaskState(enTask.Import, enTaskState.Idle);
            if (filesPresent)
            {
                this.panelFileControls.SetTaskState(enTask.Clear, enTaskState.Idle);

                this.panelFileControls.SetTaskState(enTask.Save, enTaskState.Idle);

                // Analyze is offered only when at least one setting was modified since the last
                // analysis.
                if (anyModifiedSettings)
                    this.panelFileControls.SetTaskState(enTask.Analyze, enTaskState.Idle);
                else
                    this.panelFileControls.SetTaskState(enTask.Analyze, enTaskState.Disabled);

                this.EnableAnalysisGraph(true);
            }
        }

        private delegate void DelegateEnable(bool enable);
        /// <summary>
        /// When called from a worker thread, this re-invokes itself on the panel's thread through
        /// the delegate. Invoke blocks until the panel has been updated.
        /// </summary>
        private void EnableAnalysisGraph(bool enable)
        {
            if (panelAnalysisGraph.InvokeRequired)
            {
                panelAnalysisGraph.Invoke(new DelegateEnable(this.EnableAnalysisGraph), enable);
            }
            else
            {
                panelAnalysisGraph.Enabled = enable;
            }
        }

        /// <summary>
        /// The Analyze task state is not changed here.
        /// </summary>
        public void FileClear()
        {
            this.panelFileControls.SetTaskState(enTask.Import, enTaskState.Idle);
            this.panelFileControls.SetTaskState(enTask.Clear, enTaskState.Disabled);
            this.panelFileControls.SetTaskState(enTask.Save, enTaskState.Disabled);
            this.EnableAnalysisGraph(false);
        }

        public void FileSaveRunning()
        {
            this.panelFileControls.SetTaskState(enTask.Save, enTaskState.Active);
            this.panelFileControls.SetTaskState(enTask.Import, enTaskState.Disabled);
            this.panelFileControls.SetTaskState(enTask.Clear, enTaskState.Disabled);
            this.EnableAnalysisGraph(false);
        }
        /// <summary>
        /// Unlike FileSaveRunning, this leaves the graph enabled so per-instrument states and
        /// progress stay visible.
        /// </summary>
        public void AnalysisRunning()
        {
            this.panelFileControls.SetTaskState(enTask.Save, enTaskState.Disabled);
            this.panelFileControls.SetTaskState(enTask.Import, enTaskState.Disabled);
            this.panelFileControls.SetTaskState(enTask.Clear, enTaskState.Disabled);
            this.panelFileControls.SetTaskState(enTask.Analyze, enTaskState.Active);
        }

        public void InstrumentState(enAnalysisInstrument instrument, BaseAnalysisSettingsHandler.enInstrumentState state)
        {
            var t = GetTaskForInstrument(instrument);
            // Converts by name: for example, an instrument state named Active becomes
            // enTaskState.Active. Enum.Parse throws if a state name has no match in enTaskState.
            var s = (enTaskState)Enum.Parse(typeof(enTaskState), state.ToString());
            this.panelAnalysisGraph.SetTaskState(t, s);
        }
        private enTask GetTaskForInstrument(enAnalysisInstrument instrument)
        {
            enTask task;
            // Example: TimeSegment maps to ROISelection. Any instrument not listed throws
            // ArgumentOutOfRangeException. That makes InstrumentState, SetProgress and
            // SetAnalysisSource throw before either panel is touched.
            switch (instrument)
            {
                case enAnalysisInstrument.HBDetector:
                    task = enTask.HBAnalysis;
                    break;
                case enAnalysisInstrument.HB2D:
                    task = enTask.HB2DAnalysis;
                    break;
                case enAnalysisInstrument.Averager:
                    task = enTask.AvgAnalysis;
                    break;
                case enAnalysisInstrument.QTDetector:
                    task = enTask.QTAnalysis;
                    break;
                case enAnalysisInstrument.SpectralFilter:
                    task = enTask.Filter;
                    break;
                case enAnalysisInstrument.TimeSegment:
                    task = enTask.ROISelection;
                    break;
                case enAnalysisInstrument.RawData:
                    task = enTask.RawDataReading;
                    break;
                case enAnalysisInstrument.Results:
                    task = enTask.Results;
                    break;
                case enAnalysisInstrument.BurstDetector:
                    task = enTask.BurstAnalysis;
                    break;
                case enAnalysisInstrument.SpikeDetector:
                    task = enTask.SpikeAnalysis;
                    break;
                case enAnalysisInstrument.ChannelSelector:
                    task = enTask.ChannelSelection;
                    break;
                case enAnalysisInstrument.MinMaxDetector:
                    task = enTask.MinMaxDetection;
                    break;
                case enAnalysisInstrument.NetworkBurstDetector:
                    task = enTask.NetworkBurstAnalysis;
                    break;
                case enAnalysisInstrument.SpikeAnalyzer:
                    task = enTask.SpikeTriggeredAnalysis;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("instrument", instrument, null);
            }

            return task;
        }

        public void SetProgress(enAnalysisInstrument instrument, int value)
        {
            var t = GetTaskForInstrument(instrument);
            this.panelAnalysisGraph.SetProgress(t, value);
        }

        public void SetAnalysisSource(enAnalysisInstrument root, enAnalysisInstrument source)
        {
            // Both instruments are mapped first, so an unmapped root or source throws before the
            // panel is called.
            this.panelAnalysisGraph.SetAnalysisSource(this.GetTaskForInstrument(root), this.GetTaskForInstrument(source));
        }

        public void ClearAnalysisSource()
        {
            this.panelAnalysisGraph.ClearAnalysisSource();
        }

        /// <summary>
        /// Shared by both panels: file actions (Import, Clear, Save, Analyze) and one task per
        /// analysis instrument. The underlying values follow declaration order, from 0 to 17.
        /// </summary>
        public enum enTask
        {
            Import,
            Clear,
            Save,
            QTAnalysis,
            HBAnalysis,
            HB2DAnalysis,
            AvgAnalysis,
            RawDataReading,
            ROISelection,
            Filter,
            SpikeAnalysis,
            BurstAnalysis,
            ChannelSelection,
            Results,
            Analyze,
            MinMaxDetection,
            NetworkBurstAnalysis,
            SpikeTriggeredAnalysis
        }

        /// <summary>
        /// The names must match the instrument state names that InstrumentState parses.
        /// </summary>
        public enum enTaskState
        {
            Disabled,
            Idle,
            Active,
            Modified
        }

        private PanelFileControls panelFileControls;
        private PanelAnalysisGraph panelAnalysisGraph;
    }
}
