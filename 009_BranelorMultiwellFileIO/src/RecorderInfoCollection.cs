namespace Branelor.Multiwell.FileIO
{
    using System.Collections.Generic;

    public partial class RecorderInfoCollection
    {
        /// <summary>
        /// Stores the recorder under its ID in the dictionary of its dose index, which the list grows to, and
        /// maps each of its channels to it.
        /// </summary>
        private void Add(int doseIndex, RecorderInfo info)
        {
            lock (this.updateLock)
            {
                while (this.Count <= doseIndex)
                    base.Add(new Dictionary<int, RecorderInfo>());
                this[doseIndex].Add(info.ID, info);
                if (!this.channelIDToRecorderID.ContainsKey(doseIndex))
                    this.channelIDToRecorderID.Add(doseIndex, new Dictionary<int, int>());
                foreach (int channelID in info.ChannelIDs)
                    this.channelIDToRecorderID[doseIndex][channelID] = info.ID;
            }
        }
    }
}
