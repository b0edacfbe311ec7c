/*
 * Holds one extracted heartbeat: the amplitude and time of its maximum, its minimum and its
 * steepest fall, plus the slope, with amplitudes scaled by a power-of-ten signal exponent. Derived
 * properties give the peak-to-peak amplitude, duration and slope. SignalExponent rescales the
 * stored amplitudes. Read and Write map the values to attributes of one NaPeak XML element.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Branelor.CardioTools
{
    public class NaPeak
    {
        private const string name = "NaPeak";

        public long MaximumAmplitude { get; set; }
        public long MaximumTimeStamp { get; set; }
        public long MinimumAmplitude { get; set; }
        public long MinimumTimeStamp { get; set; }
        public double Slope { get; set; }
        public long SlopeAtAmplitude { get; set; }
        public long SlopeAtTimeStamp { get; set; }

        /// <summary>
        /// With exponent -9, an amplitude of 2000 over a duration of 100 gives -2000/(100*1000) =
        /// -0.02; with zero duration, a nonzero amplitude returns double.MinValue and a zero
        /// amplitude returns 0.
        /// </summary>
        public double SlopePeakToPeak
        {
            get
            {
                if (DurationPeakToPeak != 0)
                {
                    // Both differences are absolute, so the sign is inverted: a fall from maximum to
                    // minimum gives a negative slope, like the detector slope and in the same units.
                    return -1d * AmplitudePeakToPeak /
                           (DurationPeakToPeak *
                            Math.Pow(10,
                                     -6 - signalExponent));
                }
                if (AmplitudePeakToPeak > 0)
                {
                    return double.MinValue;
                }
                if (AmplitudePeakToPeak < 0)
                {
                    return double.MaxValue;
                }
                return 0;
            }
        }

        /// <summary>
        /// Absolute values, so it does not matter whether the maximum comes before or after the
        /// minimum.
        /// </summary>
        public long DurationPeakToPeak
        {
            get { return Math.Abs(MaximumTimeStamp - MinimumTimeStamp); }
        }

        public long AmplitudePeakToPeak
        {
            get { return Math.Abs(MaximumAmplitude - MinimumAmplitude); }
        }

        public int SignalExponent
        {
            get
            {
                return signalExponent;
            }

            set
            {
                // Multiplies amplitudes by 10 to the power old minus new and truncates:
                // MaximumAmplitude 5432 going from -9 to -6 becomes 5; Slope and timestamps are
                // left unchanged.
                var changeAmp = Math.Pow(10,
                                            (signalExponent - value));
                MaximumAmplitude = (long) (MaximumAmplitude*changeAmp);
                MinimumAmplitude = (long) (MinimumAmplitude*changeAmp);
                SlopeAtAmplitude = (long) (SlopeAtAmplitude*changeAmp);
                signalExponent = value;
            }
        }

        private int signalExponent = -9;

        /// <summary>
        /// -1 marks every value as unset; Read overwrites only the attributes that are present.
        /// </summary>
        public NaPeak(int exponent = -9)
        {
            MaximumAmplitude = -1;
            MaximumTimeStamp = -1;
            MinimumAmplitude = -1;
            MinimumTimeStamp = -1;
            Slope = -1;
            SlopeAtAmplitude = -1;
            SlopeAtTimeStamp = -1;
            signalExponent = exponent;
        }

        public long GetTimeStamp(enHBTimeStampType timeStampType)
        {
            switch (timeStampType)
            {
                case enHBTimeStampType.Minimum:
                    return MinimumTimeStamp;
                case enHBTimeStampType.Maximum:
                    return MaximumTimeStamp;
                case enHBTimeStampType.MaxSlope:
                    return SlopeAtTimeStamp;
                default:
                    throw new ArgumentOutOfRangeException("timeStampType", timeStampType, null);
            }
        }

        /// <summary>
        /// Advances to the next node and throws unless it is named NaPeak; each missing attribute
        /// leaves its current value, so a fresh instance keeps -1 there.
        /// </summary>
        public void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();

            if (name != reader.Name)
            {
                throw new FieldAccessException("Results file: Cannot read data field of " + name + ".");
            }
            if (reader.GetAttribute("MaxAmp") != null)
            {
                this.MaximumAmplitude = long.Parse(reader.GetAttribute("MaxAmp"));
            }
            if (reader.GetAttribute("MaxTS") != null)
            {
                this.MaximumTimeStamp = long.Parse(reader.GetAttribute("MaxTS"));
            }
            if (reader.GetAttribute("MinAmp") != null)
            {
                this.MinimumAmplitude = long.Parse(reader.GetAttribute("MinAmp"));
            }
            if (reader.GetAttribute("MinTS") != null)
            {
                this.MinimumTimeStamp = long.Parse(reader.GetAttribute("MinTS"));
            }
            if (reader.GetAttribute("SlopeAtAmp") != null)
            {
                this.SlopeAtAmplitude = long.Parse(reader.GetAttribute("SlopeAtAmp"));
            }
            if (reader.GetAttribute("SlopeAtTS") != null)
            {
                this.SlopeAtTimeStamp = long.Parse(reader.GetAttribute("SlopeAtTS"));
            }
            if (reader.GetAttribute("Slope") != null)
            {
                string tempString = reader.GetAttribute("Slope");
                // A comma is taken as a German decimal separator, so both comma and invariant text
                // parse; Write always produces the invariant form.
                if (tempString.Contains(","))
                    this.Slope = double.Parse(tempString,
                                              CultureInfo.GetCultureInfo("de"));
                else
                    this.Slope = double.Parse(tempString,
                                              CultureInfo.InvariantCulture);
            }
 
        }

        /// <summary>
        /// Attribute names match those Read looks for; the signal exponent is not written.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("MaxAmp", this.MaximumAmplitude.ToString());
            writer.WriteAttributeString("MaxTS", this.MaximumTimeStamp.ToString());
            writer.WriteAttributeString("MinAmp", this.MinimumAmplitude.ToString());
            writer.WriteAttributeString("MinTS", this.MinimumTimeStamp.ToString());
            writer.WriteAttributeString("SlopeAtAmp", this.SlopeAtAmplitude.ToString());
            writer.WriteAttributeString("SlopeAtTS", this.SlopeAtTimeStamp.ToString());
            writer.WriteAttributeString("Slope", this.Slope.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
