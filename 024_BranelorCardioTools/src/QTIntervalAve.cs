/*
 * Holds a T-wave point found on an averaged signal: its timestamp, and an amplitude stored as an
 * integer scaled by 10^SignalExponent. It is saved to and loaded from XML. Changing SignalExponent
 * rescales the stored amplitude, so the order in which Read and Copy assign the exponent and the
 * amplitude matters. Read accepts both the current element name and the older QTInterval name.
 */
using System;
using System.Xml;

namespace Branelor.CardioTools
{
    public class QTIntervalAve
    {
        private const int writeVersion = 2;
        private const string nameV1 = "QTInterval";
        private const string name = "QTIntervalFromAverage";

        private int signalExponent;

        public long TTimeStamp { get; set; }
        public long TAmplitude { get; set; }
        public bool ManuallyChanged { get; set; }
        public int Index { get; set; }
        public enTDetectionType DetectionType { get; set; }

        public int SignalExponent
        {
            get { return signalExponent; }
            set 
            {
                // Rescales TAmplitude by 10^(old − new) so the amplitude it represents stays the
                // same. Example: moving from −9 to −6 turns 5000000 into 5000. The long cast
                // truncates, so moving to a coarser exponent can drop digits.
                double val = Math.Pow(10, (this.signalExponent - value));
                this.TAmplitude = (long)(this.TAmplitude * val);
                signalExponent = value;
            }
        }
        /// <summary>
        /// The default exponent of −9 applies until a file or Copy supplies another.
        /// </summary>
        public QTIntervalAve(int signalExponent = -9)
        {
            this.TTimeStamp = -1;
            this.TAmplitude = 0;
            this.ManuallyChanged = false;
            this.Index = -1;
            this.DetectionType = enTDetectionType.Undefined;
            this.signalExponent = signalExponent;
        }

        /// <summary>
        /// The current element name is accepted only with a Version attribute. Otherwise the name
        /// must be the old QTInterval, or FieldAccessException is thrown. Any attribute that is
        /// absent leaves the current value unchanged.
        /// </summary>
        public void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();
            if ((name == reader.Name) && (reader.GetAttribute("Version") != null))
            {
                int version = int.Parse(reader.GetAttribute("Version"));
            }
            else if (nameV1 != reader.Name)
            {
                throw new FieldAccessException("Results file: Cannot read data field of QTInterval.");
            }
            // SignalExponent is set before TAmplitude, so the setter rescales the old amplitude,
            // which the file value then replaces. Reversing the order would rescale the loaded
            // amplitude.
            if (reader.GetAttribute("SignalExponent") != null)
            {
                this.SignalExponent = int.Parse(reader.GetAttribute("SignalExponent"));
            }
            if (reader.GetAttribute("Index") != null)
            {
                this.Index = int.Parse(reader.GetAttribute("Index"));
            }
            if (reader.GetAttribute("TTimeStamp") != null)
            {
                this.TTimeStamp = long.Parse(reader.GetAttribute("TTimeStamp"));
            }
            if (reader.GetAttribute("TAmplitude") != null)
            {
                this.TAmplitude = long.Parse(reader.GetAttribute("TAmplitude"));
            }
            if (reader.GetAttribute("UserDefined") != null)
            {
                this.ManuallyChanged = bool.Parse(reader.GetAttribute("UserDefined"));
            }
            if (reader.GetAttribute("DetectionType") != null)
            {
                this.DetectionType = (enTDetectionType)Enum.Parse(typeof(enTDetectionType), reader.GetAttribute("DetectionType"));
            }
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteAttributeString("SignalExponent", this.SignalExponent.ToString());
            writer.WriteAttributeString("Index", this.Index.ToString());
            writer.WriteAttributeString("TTimeStamp", this.TTimeStamp.ToString());
            writer.WriteAttributeString("TAmplitude", this.TAmplitude.ToString());
            // ManuallyChanged is stored under the attribute name UserDefined, which Read maps
            // back.
            writer.WriteAttributeString("UserDefined", this.ManuallyChanged.ToString());
            writer.WriteAttributeString("DetectionType", this.DetectionType.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Uses the same order as Read: the exponent first, then the amplitude, so the copy ends up
        /// with exactly the source's values.
        /// </summary>
        public void Copy(QTIntervalAve source)
        {
            this.SignalExponent = source.SignalExponent;
            this.TTimeStamp = source.TTimeStamp;
            this.TAmplitude = source.TAmplitude;
            this.ManuallyChanged = source.ManuallyChanged;
            this.Index = source.Index;
            this.DetectionType = source.DetectionType;
        }
    }
}
