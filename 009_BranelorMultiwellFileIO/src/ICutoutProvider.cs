/*
 * Declares a source of spike cutouts from a file, opened with FileOpen and initialized through
 * InitializeAndReadDilutionSeries. Spikes are returned as a list for one channel, or as a
 * dictionary keyed by channel ID for all channels or a chosen set. Each query has one overload
 * with a TimeRange and one without. The conversion factor, tick and signal exponent come alongside
 * them.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;
using Branelor.RawDataFileIO;
using System.Collections.Generic;
using Branelor.Tools;

namespace Branelor.Multiwell.FileIO
{
    public interface ICutoutProvider
	{
		int RecordingID {  get; set; }
		void FileOpen(string fileName);
		void FileClose();
		bool InitializeAndReadDilutionSeries(ExperimentSettings settings, bool readDilutionSeries);
		List<Spike> GetSpikes(int chID, TimeRange timeRange);
		Dictionary<int, List<Spike>> GetSpikeDict(TimeRange timeRange);
		Dictionary<int, List<Spike>> GetSpikeDict(IEnumerable<int> chIDs, TimeRange timeRange);
		List<Spike> GetSpikes(int chID);
		Dictionary<int, List<Spike>> GetSpikeDict();
		Dictionary<int, List<Spike>> GetSpikeDict(IEnumerable<int> chIDs);
		long GetConversionFactor();
		long GetTick();
		int GetSignalExponent();
	}
}
