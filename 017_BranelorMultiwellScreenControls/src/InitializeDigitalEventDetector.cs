/*
 * If the data source has digital output channels, this action stops the digital event tool, points
 * it at that stream, labels its event output, selects the channels present among 0 to 3, and
 * starts it again. Rollback stops the tool. With no digital channels the tool is not touched, and
 * the step reports OK.
 */
using System.Collections.Generic;
using Branelor.DigitalEventTool;
using Branelor.Tools;
using GalmeNex;

namespace Branelor.Multiwell.ScreenControls
{
    internal class InitializeDigitalEventDetector : ExperimentPrepareAction
    {
        private readonly DataSourceSettings settings;
        private readonly DigitalEventTool.DigitalEventTool digitalEventTool;

        public InitializeDigitalEventDetector(DataSourceSettings settings, DigitalEventTool.DigitalEventTool digitalEventTool)
        {
            this.settings = settings;
            this.digitalEventTool = digitalEventTool;
        }

        public override System.Threading.Tasks.Task<ResultTuple> PrepareForStart()
        {
            if (settings.OutputStreamDigitalData.Entities.Count > 0)
            {
                // The tool is stopped before its input stream and channels change, and it is
                // started only after both are set.
                digitalEventTool.Break();
                digitalEventTool.Settings.SetInputStream(settings.OutputStreamDigitalData);
                digitalEventTool.Settings.OutputStreamEvent.Label = "Digital Events";

                var selectedChannels = new List<int>();
                // Only channels that are present are added, in the fixed order 0, 2, 3, 1. For
                // example, a stream with channels 1 and 2 gives [2, 1].
                if (settings.OutputStreamDigitalData.Entities.Contains(0))
                    selectedChannels.Add(0);
                if (settings.OutputStreamDigitalData.Entities.Contains(2))
                    selectedChannels.Add(2);
                if (settings.OutputStreamDigitalData.Entities.Contains(3))
                    selectedChannels.Add(3);
                if (settings.OutputStreamDigitalData.Entities.Contains(1))
                    selectedChannels.Add(1);
                digitalEventTool.Settings.SelectedChannels = selectedChannels;

                digitalEventTool.Start();
            }

            return System.Threading.Tasks.Task.FromResult(ResultTuple.CreateOkTuple());
        }

        public override void Rollback()
        {
            // Rollback stops the tool even when PrepareForStart did not touch it.
            digitalEventTool.Break();
        }
    }
}
