/*
 * Holds the scaling and acquisition settings for one data stream and turns them into a conversion
 * factor. The factor, its unit and its exponent live in a PhysicalUnitConversionFactors object,
 * which this class creates, replaces on copy and updates through its forwarding members. Changing
 * the user gain recomputes the factor as picovolts per digit divided by that gain. Write emits a
 * version 3 PhysicalUnitInfoHandler element, and Read accepts older versions by reading only the
 * child elements each version carried, in the same order Write produces them.
 */
using System;
using System.Xml;
using System.Globalization;

namespace Branelor.DeviceTools {

    public class PhysicalUnitInfoHandler {

        public PhysicalUnitConversionFactors ConversionFactors { get; private set; }

        public decimal SampleRate { get; set; }

        /// <summary>
        /// Set only by the constructor, Copy, Read and SetUserDefinedGainAndUpdateConversionFactor,
        /// so callers change it through that method, which also refreshes the conversion factor.
        /// </summary>
        public decimal UserDefinedGain { get; private set; }
        public int AdcZero { get; set; }
        public int NumberOfAdcBits { get; set; }
        public decimal VoltageRangeMinimumInMicroVolt { get; set; }
        public decimal VoltageRangeMaximumInMicroVolt { get; set; }
        public decimal RangeMaximum { get; set; }
        public decimal RangeMinimum { get; set; }
        public string RangeUnit { get; set; }

        /// <summary>
        /// A gain of 1 is neutral, and it keeps the division in SetConversionFactorValues from
        /// hitting zero on a fresh instance.
        /// </summary>
        public PhysicalUnitInfoHandler()
        {
            this.ConversionFactors = new PhysicalUnitConversionFactors();
            this.UserDefinedGain = 1;
        }

        /// <summary>
        /// The private setters of ConversionFactors and UserDefinedGain can be assigned in this
        /// initializer because it runs inside the class. The factors go through
        /// PhysicalUnitConversionFactors.Copy instead of taking the reference from puih; a null
        /// puih throws NullReferenceException.
        /// </summary>
        public static PhysicalUnitInfoHandler Copy(PhysicalUnitInfoHandler puih) 
        {
            return new PhysicalUnitInfoHandler{
                    ConversionFactors = PhysicalUnitConversionFactors.Copy(puih.ConversionFactors),
                    SampleRate = puih.SampleRate,
                    UserDefinedGain = puih.UserDefinedGain,
                    AdcZero = puih.AdcZero,
                    NumberOfAdcBits = puih.NumberOfAdcBits,
                    VoltageRangeMinimumInMicroVolt = puih.VoltageRangeMinimumInMicroVolt,
                    VoltageRangeMaximumInMicroVolt = puih.VoltageRangeMaximumInMicroVolt,
                    RangeMaximum = puih.RangeMaximum,
                    RangeMinimum = puih.RangeMinimum,
                    RangeUnit = puih.RangeUnit,
            };
        }

        /// <summary>
        /// Builds a placeholder with factor 1, unit "V" and a sample rate of 10e3M, which is 10000.
        /// </summary>
        public static PhysicalUnitInfoHandler GetDummyHandler()
        {
            PhysicalUnitInfoHandler puih = new PhysicalUnitInfoHandler();
            puih.ConversionFactors = new PhysicalUnitConversionFactors();
            puih.SetConversionFactor(1);
            puih.SampleRate = 10e3M;
            puih.ConversionFactors.Unit = "V";
            return puih;
        }

        public decimal GetConversionFactor()
        {
            return this.ConversionFactors.ConversionFactor;
        }

        public string Unit 
        {
            get { return ConversionFactors.Unit; }
            set { ConversionFactors.Unit = value; }
        }

        /// <summary>
        /// Setting goes through SetExponent rather than a plain assignment, so whatever that method
        /// does on the factors object is applied.
        /// </summary>
        public int Exponent 
        {
            get { return ConversionFactors.Exponent; }
            set { ConversionFactors.SetExponent(value); }
        }

        public decimal GetSampleRate()
        {
            return this.SampleRate;
        }

        public void SetSampleRate(decimal sampleRate)
        {
            this.SampleRate = sampleRate;
        }

        public (long conversionFactorInt64, int conversionFactorExponent, string basicUnit) GetConversionFactorAsLongIntegralWithExp()
        {
            return this.ConversionFactors.GetConversionFactorAsLongIntegralWithExp();
        }

        decimal CalculateConversionFactor(int resolution, long voltageRange, decimal gain)
        {
            int branelorMaxValue = (int)(1L << resolution); // equivalent to 2^resolution
            decimal conversionFactor = (decimal)(voltageRange * 2 * 1000 * 1000 * 1000) / gain / (decimal)branelorMaxValue;
            return conversionFactor;
        }

        /// <summary>
        /// The child order here is the order Read expects. The Version attribute must match the
        /// highest version Read understands so that every element written is also read back.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement("PhysicalUnitInfoHandler");
            writer.WriteAttributeString("Version", "3");
            this.ConversionFactors.Write(writer);
            writer.WriteElementString("SampleRate", this.SampleRate.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("UserDefinedGain", this.UserDefinedGain.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("AdcZero", this.AdcZero.ToString());
            writer.WriteElementString("NumberOfAdcBits", this.NumberOfAdcBits.ToString());
            writer.WriteElementString("VoltageRangeMinimumInMicroVolt", this.VoltageRangeMinimumInMicroVolt.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("VoltageRangeMaximumInMicroVolt", this.VoltageRangeMaximumInMicroVolt.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("RangeMaximum", this.RangeMaximum.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("RangeMinimum", this.RangeMinimum.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Read consumes elements strictly in sequence, so a document whose elements are reordered
        /// or missing for its declared version makes ReadElementContentAs... throw.
        /// </summary>
        public void Read(XmlReader reader)
        {
			// With no Version attribute the version stays 0, and only the factors, SampleRate and
			// UserDefinedGain are read; the other properties keep their current values.
			int version = 0;
			if (reader.AttributeCount > 0) {
				string versionString = reader.GetAttribute("Version");
				if (versionString != null) {
					version = int.Parse(versionString);
				}
			}
            // The attribute must be read before this call, because ReadStartElement moves the
            // reader past the start tag and its attributes.
            reader.ReadStartElement("PhysicalUnitInfoHandler");
            ConversionFactors.Read(reader);
            SampleRate = reader.ReadElementContentAsDecimal("SampleRate", string.Empty);
            UserDefinedGain = reader.ReadElementContentAsDecimal("UserDefinedGain", string.Empty);
			// Version 1 added the ADC fields, version 2 the voltage range and version 3 the range
			// limits, so each block is read only when the stored version is high enough.
			if (version > 0) {
				AdcZero = reader.ReadElementContentAsInt ("AdcZero", string.Empty);
				NumberOfAdcBits = reader.ReadElementContentAsInt ("NumberOfAdcBits", string.Empty);
			}
			if (version > 1) {
				VoltageRangeMinimumInMicroVolt = reader.ReadElementContentAsDecimal ("VoltageRangeMinimumInMicroVolt", string.Empty);
				VoltageRangeMaximumInMicroVolt = reader.ReadElementContentAsDecimal ("VoltageRangeMaximumInMicroVolt", string.Empty);
			}
			if (version > 2) {
				RangeMaximum = reader.ReadElementContentAsDecimal ("RangeMaximum", string.Empty);
				RangeMinimum = reader.ReadElementContentAsDecimal ("RangeMinimum", string.Empty);
			}
            reader.ReadEndElement();
        }

        /// <summary>
        /// The gain is stored first because SetConversionFactorValues reads this.UserDefinedGain to
        /// compute the factor.
        /// </summary>
        public void SetUserDefinedGainAndUpdateConversionFactor(decimal gain, long resolutionPerDigitInPicoVolt)
        {
            this.UserDefinedGain = gain;
            this.SetConversionFactorValues(resolutionPerDigitInPicoVolt);
        }

        void SetConversionFactorValues(long resolutionPerDigitInPicoVolt)
        {
			// Example: 1000 pV per digit with gain 10 gives a factor of 100. A gain of 0 makes the
			// decimal division throw DivideByZeroException.
			ConversionFactors.SetConversionFactor ((decimal)resolutionPerDigitInPicoVolt / this.UserDefinedGain);
        }

        public void SetConversionFactor(decimal conversionFactor) {
            ConversionFactors.SetConversionFactor(conversionFactor);
        }
    }

}
