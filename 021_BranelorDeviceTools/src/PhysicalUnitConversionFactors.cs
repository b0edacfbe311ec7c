/*
 * Holds a factor, a power of ten and a unit for turning raw digits into physical values. It can
 * copy itself, rescale the factor into an integer and exponent pair, and round-trip through XML.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Branelor.DeviceTools
{
    /// <summary>
    /// Converts raw digits to a physical value: value = digits * ConversionFactor * 10^Exponent,
    /// in Unit.
    /// </summary>
    public class PhysicalUnitConversionFactors
    {
        public decimal ConversionFactor { get; private set; }

        public int Exponent { get; private set; }

        public string Unit { get; set; }

        /// <summary>
        /// The defaults of factor 1, exponent 0 and an empty unit leave digits unchanged.
        /// </summary>
        public PhysicalUnitConversionFactors()
        {
            this.ConversionFactor = 1;
            this.Unit = string.Empty;
        }

        public static PhysicalUnitConversionFactors Copy(PhysicalUnitConversionFactors source)
        {
            return new PhysicalUnitConversionFactors{
                    ConversionFactor = source.ConversionFactor,
                    Exponent = source.Exponent,
                    Unit = source.Unit,
            };
        }

        public void SetConversionFactor(decimal conversionFactor)
        {
            this.ConversionFactor = conversionFactor;
        }

        public void SetExponent(int exponent)
        {
            this.Exponent = exponent;
        }

        /// <summary>
        /// The same factor as a whole number and a power of ten: digits of the fraction move
        /// into the exponent while the whole number still fits in a long.
        /// </summary>
        public (long conversionFactorInt64, int conversionFactorExponent, string basicUnit) GetConversionFactorAsLongIntegralWithExp()
        {
            decimal mantissa = this.ConversionFactor;
            int exponent = this.Exponent;
            // Each pass moves one decimal digit into the integer part. For example, 0.125 with
            // exponent 0 becomes 1.25/-1, then 12.5/-2, then 125/-3, and the loop stops. The size
            // guard keeps the next multiplication within long range; any fraction left after the
            // guard trips is removed by decimal.Round, which rounds midpoints to even.
            while (mantissa != decimal.Truncate(mantissa) && Math.Abs(mantissa) < long.MaxValue / 10) {
                mantissa *= 10;
                exponent--;
            }
            return ((long)decimal.Round(mantissa), exponent, this.Unit);
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement("PhysicalUnitConversionFactors");
            // Invariant culture always writes a '.' decimal point, whatever the machine's locale,
            // so Read can parse it back.
            writer.WriteElementString("ConversionFactor", this.ConversionFactor.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Exponent", this.Exponent.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Unit", this.Unit);
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // The elements must appear in the order Write emits them, in no namespace; a different
            // order makes XmlReader throw.
            reader.ReadStartElement("PhysicalUnitConversionFactors");
            ConversionFactor = reader.ReadElementContentAsDecimal("ConversionFactor", string.Empty);
            Exponent = reader.ReadElementContentAsInt("Exponent", string.Empty);
            Unit = reader.ReadElementContentAsString("Unit", string.Empty);
            reader.ReadEndElement();
        }
    }
}
