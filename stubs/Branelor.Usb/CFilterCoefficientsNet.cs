// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): CFilterCoefficientsNet, the coefficients of one biquad section: y = b0 x + b1 x1 + b2 x2 - a1 y1 - a2 y2.
namespace Branelor.Usb
{
    public class CFilterCoefficientsNet
    {
        private readonly double b0, b1, b2, a1, a2;

        public CFilterCoefficientsNet(double b0, double b1, double b2, double a1, double a2)
        {
            this.b0 = b0;
            this.b1 = b1;
            this.b2 = b2;
            this.a1 = a1;
            this.a2 = a2;
        }
    }
}
