/*
 * Holds a beat seen across channels: cluster and pacemaker identifiers, a timestamp, measured and
 * interpolated latencies per channel, and a flag for user edits. These are stored as attributes of
 * one NaPeak2D XML element. Write emits version 2 with one attribute per latency, keyed by channel
 * number. Read also accepts elements that lack the Version or ModifiedByUser attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Branelor.CardioTools;

namespace Branelor.CardioTools
{
    public class NaPeak2D
    {
        private const string name = "NaPeak2D";
        /// <summary>
        /// Written as the Version attribute; Read treats a missing one as 1, which has no
        /// ModifiedByUser flag.
        /// </summary>
        private const int writeVersion = 2;

        public int ClusterID { get; set; }
        public int PaceMakerID { get; set; }
        public long TimeStamp { get; set; }

        public Dictionary<int, long> Latencies { get; set; }
        public Dictionary<int, long> InterpolatedLatencies { get; set; }
        public Boolean ModifiedByUser { get; set; }

        public NaPeak2D()
        {
            ClusterID = -1;
            PaceMakerID = -1;
            TimeStamp = -1;

            Latencies = new Dictionary<int, long>();
            InterpolatedLatencies = new Dictionary<int, long>();
            ModifiedByUser = false;
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);

            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteAttributeString("ClusterID", ClusterID.ToString());
            writer.WriteAttributeString("PaceMakerID", PaceMakerID.ToString());
            writer.WriteAttributeString("TimeStamp", TimeStamp.ToString());
            writer.WriteAttributeString("ModifiedByUser", ModifiedByUser.ToString());

            foreach (var latency in Latencies)
            {
                // Each latency becomes an attribute such as mChID-12 with value 350 for channel
                // 12; interpolated latencies use the iChID- prefix.
                writer.WriteAttributeString("mChID-" + latency.Key.ToString(), latency.Value.ToString());
            }

            foreach (var latency in InterpolatedLatencies)
            {
                writer.WriteAttributeString("iChID-" + latency.Key.ToString(), latency.Value.ToString());
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Throws unless the next element is NaPeak2D; each fixed attribute is optional and keeps
        /// its default when absent.
        /// </summary>
        public void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();

            if (name != reader.Name)
            {
                throw new FieldAccessException("Results file: Cannot read data field of " + name + ".");
            }

            int version = 1;
            int numRead = 0;
            if (reader.GetAttribute("Version") != null)
            {
                version = int.Parse(reader.GetAttribute("Version"));
                numRead++;
            }
            if (version < 2)
            {
                ModifiedByUser = false;
            }

            if (reader.GetAttribute("ClusterID") != null)
            {
                ClusterID = int.Parse(reader.GetAttribute("ClusterID"));
                numRead++;
            }

            if (reader.GetAttribute("PaceMakerID") != null)
            {
                PaceMakerID = int.Parse(reader.GetAttribute("PaceMakerID"));
                numRead++;
            }

            if (reader.GetAttribute("TimeStamp") != null)
            {
                TimeStamp = long.Parse(reader.GetAttribute("TimeStamp"));
                numRead++;
            }

            if (reader.GetAttribute("ModifiedByUser") != null)
            {
                ModifiedByUser = bool.Parse(reader.GetAttribute("ModifiedByUser"));
                numRead++;
            }

            // Starts after the number of recognised fixed attributes, which relies on those coming
            // first, as Write places them.
            for (int i = numRead; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                if (reader.Name.Contains("mChID"))
                {
                    // Remove(0, 6) strips the six-character prefix, so mChID-12 gives key 12; Add
                    // throws if the key already exists, as when Read runs twice on one instance.
                    Latencies.Add(int.Parse(reader.Name.Remove(0, 6)),
                                  long.Parse(reader.Value));
                }
                else if (reader.Name.Contains("iChID"))
                {
                    InterpolatedLatencies.Add(int.Parse(reader.Name.Remove(0, 6)),
                                              long.Parse(reader.Value));
                }
            }
        }
    }
}
