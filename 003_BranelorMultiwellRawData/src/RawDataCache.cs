using System.Collections.Generic;
using System.Linq;
using Branelor.Multiwell.Utilities;
using Branelor.DataStream;

namespace Branelor.Multiwell.RawData
{
    /// <summary>
    /// This class integrates well number, dose label and channel index and their corresponding data, and saves the information in the data structure shown below.
    /// 
    /// Structure: It contains a dictionary; each item of the dictionary contains the information on the well number as a key and the corresponding data.<br/>
    /// In case of the value of the dictionary: dictionary of dose information is further included. The key of this dictionary is the dose label.<br/>
    /// The dictionary value has a dictionary of the channel information as the value of the this dictionary. In the channel dictionary, a key is ch index, the value is the channel cache holding the raw data.<br/>
    /// </summary>
    public class RawDataCache : Dictionary<WellIdentifier, Dictionary<string, Dictionary<int, IChannelCache>>>
    {
        /// <summary>
        /// Shared by RemoveWellDose, Add, Clear and NumElements so that changes to the nested
        /// dictionaries do not overlap, nor a sum over them.
        /// </summary>
        private object accessLock = new object();

        ///<summary>Gets or sets whether the cache is of segmented type or normal</summary>
        public bool IsSegmentCache { get; set; }
        ///<summary>Gets or sets the number of cache segments if the cache is of segmented type</summary>
        public int MaxNumberSegments { get; set; }

        ///<summary> Gets the total number of cached raw data elements</summary>
        public int NumElements
        {
            get
            {
                if (Count == 0)
                    return 0;
                // Sums the Count of every channel cache across all wells and doses, for example
                // two wells with channel counts 3 and 5 give 8. The reader's thread adds while the
                // UI thread asks for room in the cache.
                lock (accessLock)
                    return this.Values.Sum(dose => dose.Values.Sum(channel => channel.Count));
            }
        }

        /// <summary>
        /// Checks whether the cache has a specified well
        /// </summary>
        /// <param name="well"></param>
        /// <returns></returns>
        public bool Contains(WellIdentifier well)
        {
            return this.ContainsKey(well);
        }

        /// <summary>
        /// Checks whether the well has a specified dose... 
        /// </summary>
        /// <param name="well"></param>
        /// <param name="dose"></param>
        /// <returns></returns>
        public bool Contains(WellIdentifier well, string dose)
        {
            return Contains(well) && this[well].ContainsKey(dose);
        }

        /// <summary>
        /// ... and its channel...
        /// </summary>
        /// <param name="well"></param>
        /// <param name="dose"></param>
        /// <param name="channel"></param>
        /// <returns></returns>
        public bool Contains(WellIdentifier well, string dose, int channel)
        {
            return Contains(well, dose) && this[well][dose].ContainsKey(channel);
        }

        /// <summary>
        /// ... and the cached time range covers the specified time range
        /// </summary>
        /// <param name="well"></param>
        /// <param name="dose"></param>
        /// <param name="channel"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public bool Contains(WellIdentifier well, string dose, int channel, long from, long to)
        {
            // Covered only when the held span starts at or before from and ends at or after to;
            // for example a channel holding 100 to 500 covers a request for 200 to 400 but not one
            // for 50 to 400.
            return Contains(well, dose, channel) && this[well][dose][channel].From <= from && this[well][dose][channel].To >= to;
        }

        /// <summary>
        /// Removes a specified dose from a well and does cleanup for any empty dictionaries 
        /// </summary>
        /// <param name="well"></param>
        /// <param name="dose"></param>
        public void RemoveWellDose(WellIdentifier well, string dose)
        {
            lock (this.accessLock)
            {
                if (Contains(well, dose))
                {
                    this[well].Remove(dose);
                    // A well left with no doses is removed, so Contains(well) only reports wells
                    // that still hold at least one dose.
                    if (this[well].Count == 0)
                        Remove(well);
                }
            }
        }

        /// <summary>
        /// Adds new data to the cache
        /// </summary>
        /// <param name="data"></param>
        /// <param name="wellID"></param>
        /// <param name="dose"></param>
        /// <param name="ch"></param>
        /// <param name="tick"></param>
        public void Add(DataChunk<int> data, WellIdentifier wellID, InfoDose dose, int ch, long tick)
        {
            // Creating the missing levels and adding the data happen under one lock, so two
            // threads adding to the same new well or channel cannot both create it.
            lock (this.accessLock)
            {
                // Unexisting well
                if (Contains(wellID) == false)
                    this.Add(wellID, new Dictionary<string, Dictionary<int, IChannelCache>>());

                // Unexisting dose for the given well
                if (Contains(wellID, dose.Label) == false)
                    this[wellID].Add(dose.Label, new Dictionary<int, IChannelCache>());

                // Unexisting channel for the given well and dose
                if (Contains(wellID, dose.Label, ch) == false)
                    this[wellID][dose.Label][ch] = MakeChannelCache(dose.From, dose.To, tick);

                // Reached with the channel present in every case, because the steps above create
                // the well, the dose and the channel in that order, each one needing the level
                // above it.
                this[wellID][dose.Label][ch].Add(data);
            }
        }

        private IChannelCache MakeChannelCache(long from, long to, long tick)
        {
            // The segmented kind is sized by MaxNumberSegments and ignores from and to.
            if (this.IsSegmentCache)
                return new ChannelSegmentCache(this.MaxNumberSegments, tick);
            else
                return new ChannelCache(from, to, tick);
        }

        /// <summary>
        /// Clears out the whole cache
        /// </summary>
        public void Clear()
        {
            lock (accessLock)
                base.Clear();
        }
    }
}
