// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): ButterworthFilterLowPassNet, a digital Butterworth low-pass as biquad sections.
namespace Branelor.Usb
{
    public class ButterworthFilterLowPassNet
    {
        private readonly CFilterCoefficientsNet[] biquads;

        /// <param name="filterID">Which filter of the device the coefficients are meant for.</param>
        public ButterworthFilterLowPassNet(int filterID, int order, double sampleRate, double cornerFrequency, float gain)
        {
            biquads = ButterworthDesign.Design(false, order, sampleRate, cornerFrequency, gain);
        }

        public CFilterCoefficientsNet[] GetBiQuads() => biquads;
    }
}
