// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): ButterworthFilterHighPassNet, a digital Butterworth high-pass as biquad sections.
namespace Branelor.Usb
{
    public class ButterworthFilterHighPassNet
    {
        private readonly CFilterCoefficientsNet[] biquads;

        /// <param name="filterID">Which filter of the device the coefficients are meant for.</param>
        public ButterworthFilterHighPassNet(int filterID, int order, double sampleRate, double cornerFrequency, float gain)
        {
            biquads = ButterworthDesign.Design(true, order, sampleRate, cornerFrequency, gain);
        }

        public CFilterCoefficientsNet[] GetBiQuads() => biquads;
    }
}
