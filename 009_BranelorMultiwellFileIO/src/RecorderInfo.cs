/*
 * Describes the recorders of a run (wells, channels, output file names) and groups them by dose
 * index, so that a channel and a dose can be traced back to the recorder that owns them.
 */
namespace Branelor.Multiwell.FileIO
{
    using System.Collections.Generic;

    public class RecorderInfo    
    {
        public int ID { get; set; }
        public int InternalCompoundID { get; set; }
        public string CompoundID { get; set; }
        public int PlateRegion { get; set; }
        public List<int> WellIDs { get; set; }
        public List<int> ChannelIDs { get; set; }
        public FileNameCreator.MultiwellFileName FileNames { get; set; }
    }

    public class RecorderDoseInfo : RecorderInfo
    {
        public int DoseIndex { get; set; }
    }

    public partial class RecorderInfoCollection : List<Dictionary<int, RecorderInfo>>
    {
        private int nextID;

        /// <summary>
        /// Hides List.Add and files a plain recorder under dose index 0. The overload is picked by
        /// the static type, so a RecorderDoseInfo held in a RecorderInfo variable also ends up
        /// here.
        /// </summary>
        public new void Add(RecorderInfo info)
        {
            this.Add(0,info);
        }

        /// <summary>
        /// Files the recorder under its own DoseIndex.
        /// </summary>
        public new void Add(RecorderDoseInfo info)
        {
            this.Add(info.DoseIndex,info);
        }

        /// <summary>
        /// Lookup in two steps: the map for that dose gives the recorder ID for the channel, and
        /// that ID is then looked up in the list entry at doseIndex. An unknown dose or channel
        /// throws, so check with ContainsRecorderForChannel first.
        /// </summary>
        public RecorderInfo GetRecorderForChannel(int channelID, int doseIndex)
        {
            lock (this.updateLock)
            {
                return this[doseIndex][this.channelIDToRecorderID[doseIndex][channelID]];
            }
        }

        public bool ContainsRecorderForChannel(int channelID, int doseIndex)
        {
            lock (this.updateLock)
            {
                return this.channelIDToRecorderID.ContainsKey(doseIndex) &&
                       this.channelIDToRecorderID[doseIndex].ContainsKey(channelID);
            }
        }

        /// <summary>
        /// Returns the current value and then increments it, so the first call returns 0.
        /// </summary>
        public int GetNextID()
        {
            return this.nextID++;
        }

        private readonly object updateLock = new object();

        /// <summary>
        /// Maps dose index to (channel ID to recorder ID) and is read under updateLock.
        /// </summary>
        private Dictionary<int, Dictionary<int, int>>
            channelIDToRecorderID = new Dictionary<int, Dictionary<int, int>>();
    }
}
