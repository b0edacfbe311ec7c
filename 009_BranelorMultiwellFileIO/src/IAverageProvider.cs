/*
 * Declares a source of per-channel Average values from a file. It has members to open and close
 * the file and to initialize, with an option to also read a dilution series from
 * ExperimentSettings. Averages can be read over a TimeRange for one channel, all channels or a
 * chosen set. The file's conversion factor, tick and signal exponent are exposed alongside them.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.RawDataFileIO;
using System.Collections.Generic;
using Branelor.Tools;

namespace Branelor.Multiwell.FileIO
{
    public interface IAverageProvider
    {
        int RecordingID { get; set; }
        void FileOpen(string fileName);
        void FileClose();
        bool Initialize();
        bool InitializeAndReadDilutionSeries(ExperimentSettings settings, bool readDilutionSeries);
        Average GetAverage(int chID, TimeRange timeRange);
        Dictionary<int, Average> GetAverages(TimeRange timeRange);
        Dictionary<int, Average> GetAverages(IEnumerable<int> chIDs, TimeRange timeRange);
        long GetConversionFactor();
        long GetTick();
        int GetSignalExponent();
        List<int> GetRecordings();
    }
}
