/*
 * Identifies one cached channel by well, dose label and channel number. Equals compares all three
 * by value. It is an overload and does not override object.Equals, so default comparers still
 * compare references.
 */
using Branelor.Multiwell.Utilities;
using System.Diagnostics.CodeAnalysis;

namespace Branelor.Multiwell.RawData
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class CacheElement
    {
        public CacheElement(WellIdentifier well, string dose, int channel)
        {
            Channel = channel;
            Well = well;
            Dose = dose;
        }

        public WellIdentifier Well { get; }

        public string Dose { get; }

        public int Channel { get; }

        public bool Equals(CacheElement other)
        {
            return Dose == other.Dose && Well == other.Well && Channel == other.Channel;
        }
    }
}
