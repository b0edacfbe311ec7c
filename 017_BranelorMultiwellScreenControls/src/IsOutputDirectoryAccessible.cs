/*
 * Non-skippable start condition that shows an error if the recorder output path does not name an
 * existing directory.
 */
using Branelor.Multiwell.Settings;
using Branelor.Tools;
using System.IO;

namespace Branelor.Multiwell.ScreenControls
{
    public class IsOutputDirectoryAccessible : ExperimentStartCondition
    {
        private readonly RecorderSettings settings;

        public IsOutputDirectoryAccessible(RecorderSettings settings, ResultVisualizer visualizer) : base("Output Directory not accessible", visualizer, false)
        {
            this.settings = settings;
        }

        protected override ResultTuple PerformCheck()
        {
            // Directory.Exists is false for a null, empty, invalid or inaccessible path and for a
            // path to a file, so all of these fail.
            if (!Directory.Exists(settings.Path))
                return ResultTuple.CreateFailTuple($"The output directory {settings.Path} is not accessible, please enter a valid directory in the Recorder Settings");
            return ResultTuple.CreateOkTuple();
        }
    }
}
