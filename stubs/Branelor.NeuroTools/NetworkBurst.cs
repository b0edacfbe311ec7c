// Stand-in for Branelor.NeuroTools (the maker's library, not served): NetworkBurst, a burst across the channels of a well; start, length, spikes, and its XML form.
using System.Xml;

namespace Branelor.NeuroTools
{
    public class NetworkBurst
    {
        public long Timestamp { get; set; }
        public long Duration { get; set; }
        public int SpikeCount { get; set; }
        public double SpikeFrequency { get; set; }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement("NetworkBurst");
            writer.WriteAttributeString("Timestamp", XmlConvert.ToString(Timestamp));
            writer.WriteAttributeString("Duration", XmlConvert.ToString(Duration));
            writer.WriteAttributeString("SpikeCount", XmlConvert.ToString(SpikeCount));
            writer.WriteAttributeString("SpikeFrequency", XmlConvert.ToString(SpikeFrequency));
            writer.WriteEndElement();
        }

        /// <summary>Reads the next NetworkBurst element after the reader's position.</summary>
        public void Read(XmlReader reader)
        {
            reader.ReadToFollowing("NetworkBurst");
            Timestamp = XmlConvert.ToInt64(reader.GetAttribute("Timestamp"));
            Duration = XmlConvert.ToInt64(reader.GetAttribute("Duration"));
            SpikeCount = XmlConvert.ToInt32(reader.GetAttribute("SpikeCount"));
            SpikeFrequency = XmlConvert.ToDouble(reader.GetAttribute("SpikeFrequency"));
        }
    }
}
