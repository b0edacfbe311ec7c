// Stand-in for Branelor.NeuroTools (the maker's library, not served): PSTH, a peri-stimulus time histogram (bin width, window around the triggers, the triggers, spikes per bin) and its XML form;
// spikes handed in are counted into the bins of the triggers around them.
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Branelor.NeuroTools
{
    public class PSTH
    {
        private long binWidth;
        private long preTrigger;
        private long postTrigger;
        private List<long> triggers = new List<long>();
        private SortedDictionary<int, int> spikeCounts = new SortedDictionary<int, int>();

        private PSTH()
        {
        }

        public enum enOverlapHandling
        {
            All,
            Between
        }

        /// <summary>Between: a spike counts only for the triggers that have no other trigger between them and the spike.</summary>
        public enOverlapHandling OverlapHandling { get; set; }

        // The (trigger, spike) pairs counted, so that a spike handed in again is not counted twice.
        private readonly HashSet<KeyValuePair<long, long>> counted = new HashSet<KeyValuePair<long, long>>();

        /// <summary>Bins of binWidth from preTrigger before to postTrigger after each trigger.</summary>
        public static PSTH CreateByBinWidth(long binWidth, long preTrigger, long postTrigger)
        {
            return new PSTH { binWidth = binWidth, preTrigger = preTrigger, postTrigger = postTrigger };
        }

        public long BinWidth => binWidth;

        public long PreTrigger => preTrigger;

        public long PostTrigger => postTrigger;

        public int TriggerCount => triggers.Count;

        /// <summary>The triggers and their repetition index.</summary>
        public Dictionary<long, int> TriggerTimeStamps => triggers.Select((t, i) => new KeyValuePair<long, int>(t, i)).ToDictionary(x => x.Key, x => x.Value);

        public List<long> GetTriggers()
        {
            return new List<long>(triggers);
        }

        public void AddTrigger(long absoluteTimeStamp)
        {
            if (OverlapHandling == enOverlapHandling.Between)
            {
                foreach (var pair in counted.Where(x => Blocked(x.Key, x.Value, absoluteTimeStamp)).ToList())
                {
                    counted.Remove(pair);
                    spikeCounts[BinIndex(pair.Key, pair.Value)]--;
                }
            }
            triggers.Add(absoluteTimeStamp);
        }

        /// <summary>Counts each spike into the bin of every trigger whose window holds it.</summary>
        public void AddAbsoluteTimeStamps(IEnumerable<long> absoluteTimeStamps)
        {
            foreach (long spike in absoluteTimeStamps)
            {
                foreach (long trigger in triggers)
                {
                    if (spike < trigger - preTrigger || spike >= trigger + postTrigger)
                        continue;
                    if (OverlapHandling == enOverlapHandling.Between && triggers.Any(other => Blocked(trigger, spike, other)))
                        continue;
                    if (!counted.Add(new KeyValuePair<long, long>(trigger, spike)))
                        continue;
                    int bin = BinIndex(trigger, spike);
                    spikeCounts.TryGetValue(bin, out int count);
                    spikeCounts[bin] = count + 1;
                }
            }
        }

        /// <summary>The bins from -preTrigger to postTrigger around the trigger, summed over all triggers.</summary>
        public List<PSTHBin> GetBins()
        {
            return Enumerable.Range(0, (int)((preTrigger + postTrigger) / binWidth))
                .Select(i => new PSTHBin(i, TriggerCount, i * binWidth - preTrigger, (i + 1) * binWidth - preTrigger) { Count = spikeCounts.TryGetValue(i, out int count) ? count : 0 })
                .ToList();
        }

        private int BinIndex(long trigger, long spike)
        {
            return (int)((spike - trigger + preTrigger) / binWidth);
        }

        private static bool Blocked(long trigger, long spike, long other)
        {
            return spike >= trigger ? trigger < other && other <= spike : spike <= other && other < trigger;
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement("PSTH");
            writer.WriteAttributeString("BinWidth", XmlConvert.ToString(binWidth));
            writer.WriteAttributeString("PreTrigger", XmlConvert.ToString(preTrigger));
            writer.WriteAttributeString("PostTrigger", XmlConvert.ToString(postTrigger));
            writer.WriteAttributeString("Triggers", string.Join(" ", triggers));
            writer.WriteAttributeString("Bins", string.Join(" ", spikeCounts.Select(x => x.Key + ":" + x.Value)));
            writer.WriteEndElement();
        }

        /// <summary>Reads the next PSTH element after the reader's position.</summary>
        public static PSTH CreateFromXML(XmlReader reader)
        {
            reader.ReadToFollowing("PSTH");
            PSTH psth = new PSTH
            {
                binWidth = XmlConvert.ToInt64(reader.GetAttribute("BinWidth")),
                preTrigger = XmlConvert.ToInt64(reader.GetAttribute("PreTrigger")),
                postTrigger = XmlConvert.ToInt64(reader.GetAttribute("PostTrigger"))
            };
            foreach (string t in reader.GetAttribute("Triggers").Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                psth.triggers.Add(XmlConvert.ToInt64(t));
            }
            foreach (string b in reader.GetAttribute("Bins").Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = b.Split(':');
                psth.spikeCounts[XmlConvert.ToInt32(pair[0])] = XmlConvert.ToInt32(pair[1]);
            }
            return psth;
        }
    }
}
