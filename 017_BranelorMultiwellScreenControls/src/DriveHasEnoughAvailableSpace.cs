/*
 * Skippable start condition that estimates the size of the electrode recording and compares it
 * with the free space on the drive of the recorder path. It fails with a continue question if less
 * than twice the estimate is free. The estimate multiplies 4 bytes per sample by the average
 * samples per test phase, by the number of well test phases summed over all compounds' dilution
 * series, and by the recording electrodes of the first well.
 */
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;
using GalmeNex;

namespace Branelor.Multiwell.ScreenControls
{
    public class DriveHasEnoughAvailableSpace : ExperimentStartCondition
    {
        private readonly ExperimentSettings experimentSettings;
        private readonly DataSourceSettings dataSourceSettings;
        private readonly RecorderSettings recorderSettings;
        private readonly InfoPlate plate;

        public DriveHasEnoughAvailableSpace(ExperimentSettings experimentSettings, DataSourceSettings dataSourceSettings, RecorderSettings recorderSettings, InfoPlate plate, ResultVisualizer visualizer) :
            base("Storage Error", visualizer, true)
        {
            this.experimentSettings = experimentSettings;
            this.dataSourceSettings = dataSourceSettings;
            this.recorderSettings = recorderSettings;
            this.plate = plate;
        }

        protected override ResultTuple PerformCheck()
        {
            // only perform this check if electrode data recording is selected
            if (!recorderSettings.RecordElectrodeData)
                return ResultTuple.CreateOkTuple();

            //Assume analog streams are the same up to rate
            double expSizeGB = FileSizeEstimation() / 1024.0 / 1024.0 / 1024.0;
            // If no drive matches the path root, AvailableSpaceOnRecordingDrive returns -1.
            // availSpaceGB is then negative, and the check fails whenever electrode data is
            // recorded.
            double availSpaceGB = AvailableSpaceOnRecordingDrive() / 1024.0 / 1024.0 / 1024.0;

            // Example: an estimate of 10 GB needs at least 20 GB free, so 19.5 GB free fails.
            if (availSpaceGB < 2.0 * expSizeGB)
            {
                return ResultTuple.CreateFailTuple($"This experiment will consume roughly {expSizeGB:F} GB of disk space. " +
                        $"There are {availSpaceGB:F} GB of disk space remaining on the selected drive. Do you want to continue?");
            }

            return ResultTuple.CreateOkTuple();
        }

        private long FileSizeEstimation()
        {
            // Only the tick of the first available electrode channel is used. First() throws if no
            // channel is available.
            int channel = dataSourceSettings.AvailableElectrodeDataChannels.Entities.GetIDs().First();
            long samplingTick = dataSourceSettings.AvailableElectrodeDataChannels.Entities.GetItem(channel).Tick;

            long averageSampleCount;
            // With common timing, only a Timer-driven test phase adds duration/tick samples, and
            // any other timer gives 0. With per-phase timing, the Timer phases are summed and then
            // divided by the count of all phases, so non-Timer phases lower the average. Example:
            // durations 600000 and 300000 with tick 100, plus one non-Timer phase, give (6000 +
            // 3000) / 3 = 3000. An empty PhaseTimings list makes this integer division throw.
            if (experimentSettings.HasCommonPhaseTiming)
                averageSampleCount = experimentSettings.CommonPhaseTiming.TestPhaseTimer == ExperimentSettings.enPhaseTimer.Timer
                                         ? experimentSettings.CommonPhaseTiming.TestPhaseRecordingDuration/samplingTick
                                         : 0;
            else
                averageSampleCount = experimentSettings.PhaseTimings.Where(x => x.TestPhaseTimer == ExperimentSettings.enPhaseTimer.Timer).Select(x => x.TestPhaseRecordingDuration/samplingTick).Sum()/
                                     experimentSettings.PhaseTimings.Count;

            // Example: 3000 samples give 12000 bytes per channel and test phase.
            long channelSize = averageSampleCount*4; // 4 Bytes

            // Assumes every well has as many recording electrodes as the first well. First()
            // throws on a plate with no wells.
            int electrodesPerWell = plate.Wells.Values.First().RecordingElectrodes.Count;
            return channelSize * NumberOfWellTestPhases() * electrodesPerWell;
        }

        private int NumberOfWellTestPhases()
        {
            int numberOfWellTestPhases = 0;
            // Adds one test phase per series entry per well. For example, a compound on 3 wells
            // whose series each have 4 entries adds 12.
            foreach (Compound compound in experimentSettings.Compounds)
                foreach (int wellID in compound.WellIDs)
                {
                    DilutionSeries series = compound.WellSeries(wellID);
                    numberOfWellTestPhases += series.Count;
                }

            return numberOfWellTestPhases;
        }

        private long AvailableSpaceOnRecordingDrive()
        {
            var drives = System.IO.DriveInfo.GetDrives();
            var path = recorderSettings.Path;

            // Without a recorder path, the drive of the running executable is checked instead.
            if (string.IsNullOrEmpty(path))
                path = Application.ExecutablePath;

            var pathOfDrive = System.IO.Path.GetPathRoot(path);

            foreach (var drive in drives)
            {
                // GetPathRoot turns a path such as C:\Data\run into C:\, which equals the
                // RootDirectory name of that drive.
                if (drive.RootDirectory.Name == pathOfDrive)
                    return drive.AvailableFreeSpace;
            }

            return -1;
        }


    }
}
