/*
 * Stores statistics of the T-wave maximum and minimum found in raw data for one index. It writes
 * and reads them as a QTIntervalFromRawData element that holds a Maximum child and then a Minimum
 * child, in that order.
 */
using System;
using System.Xml;

namespace Branelor.CardioTools
{
    public class QTIntervalRaw
    {
        public enum enRecommendedDetection
        {
            Undefined,
            Maximum,
            Minimum
        }

        /// <summary>
        /// Mean and standard deviation of timestamp and amplitude over Samples detections. The name
        /// given to the constructor is both the element that Write emits and the element that Read
        /// demands.
        /// </summary>
        public class StatisticalValues
        {
            readonly string name;
            public long TimeStampMean { get; set; }
            public long TimeStampStdDev { get; set; }
            public long AmplitudeMean { get; set; }
            public long AmplitudeStdDev { get; set; }
            public int Samples { get; set; }
            public StatisticalValues(string name)
            {
                this.name = name;
                this.TimeStampMean = 0;
                this.TimeStampStdDev = 0;
                this.AmplitudeMean = 0;
                this.AmplitudeStdDev = 0;
                this.Samples = 0;
            }

            /// <summary>
            /// Treats the next content node as its own element and throws if the name differs. Any
            /// missing attribute keeps its current value, which is zero after construction.
            /// </summary>
            internal void Read(XmlReader reader)
            {
                reader.Read();
                reader.IsStartElement();
                if (name != reader.Name)
                {
                    throw new FieldAccessException("Cannot read statistical values of QT interval derived from raw data.");
                }
                if (reader.GetAttribute("Samples") != null)
                {
                    this.Samples = int.Parse(reader.GetAttribute("Samples"));
                }
                if (reader.GetAttribute("TimeStampMean") != null)
                {
                    this.TimeStampMean = long.Parse(reader.GetAttribute("TimeStampMean"));
                }
                if (reader.GetAttribute("TimeStampStdDev") != null)
                {
                    this.TimeStampStdDev = long.Parse(reader.GetAttribute("TimeStampStdDev"));
                }
                if (reader.GetAttribute("AmplitudeMean") != null)
                {
                    this.AmplitudeMean = long.Parse(reader.GetAttribute("AmplitudeMean"));
                }
                if (reader.GetAttribute("AmplitudeStdDev") != null)
                {
                    this.AmplitudeStdDev = long.Parse(reader.GetAttribute("AmplitudeStdDev"));
                }
            }

            internal void Write(XmlWriter writer)
            {
                writer.WriteStartElement(name);
                writer.WriteAttributeString("Samples", this.Samples.ToString());
                writer.WriteAttributeString("TimeStampMean", this.TimeStampMean.ToString());
                writer.WriteAttributeString("TimeStampStdDev", this.TimeStampStdDev.ToString());
                writer.WriteAttributeString("AmplitudeMean", this.AmplitudeMean.ToString());
                writer.WriteAttributeString("AmplitudeStdDev", this.AmplitudeStdDev.ToString());
                writer.WriteEndElement();
            }
        }

        private const string name = "QTIntervalFromRawData";
        private const int writeVersion = 1;

        public int Index { get; set; }
        public StatisticalValues Maximum { get; set; }
        public StatisticalValues Minimum { get; set; }
        public enRecommendedDetection Recommendation { get; set; }

        public QTIntervalRaw()
        {
            // These two names fix the child element names, so Read matches only what Write
            // produced.
            this.Maximum = new StatisticalValues("Maximum");
            this.Minimum = new StatisticalValues("Minimum");
            this.Index = -1;
        }

        /// <summary>
        /// Reads the outer element's attributes, then lets Maximum and Minimum each step to the
        /// next node. The children must therefore appear in the order Write emits them, with
        /// Maximum first.
        /// </summary>
        public void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();
            if (name != reader.Name)
            {
                throw new FieldAccessException("Cannot read data field of QT interval derived from raw data.");
            }
            if (reader.GetAttribute("Version") != null)
            {
                int version = int.Parse(reader.GetAttribute("Version"));
            }
            if (reader.GetAttribute("Index") != null)
            {
                this.Index = int.Parse(reader.GetAttribute("Index"));
            }
            this.Maximum.Read(reader);
            this.Minimum.Read(reader);
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteAttributeString("Index", this.Index.ToString());
            this.Maximum.Write(writer);
            this.Minimum.Write(writer);
            writer.WriteEndElement();
        }
    }
}
