// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): ButterworthDesign, the biquad sections of a digital Butterworth filter (bilinear transform).
using System;
using System.Collections.Generic;

namespace Branelor.Usb
{
    internal static class ButterworthDesign
    {
        /// <summary>
        /// Sections of an order-n Butterworth filter at corner fc for sample rate fs: n/2 second-order
        /// sections, and one first-order section (b2 = a2 = 0) when n is odd. The gain scales the first.
        /// </summary>
        public static CFilterCoefficientsNet[] Design(bool highPass, int order, double sampleRate, double cornerFrequency, float gain)
        {
            var k = Math.Tan(Math.PI * cornerFrequency / sampleRate);
            var sections = new List<CFilterCoefficientsNet>();
            double g = gain;
            for (int i = 0; i < order / 2; i++)
            {
                var a = 2 * Math.Sin(Math.PI * (2 * i + 1) / (2.0 * order));
                var norm = 1 / (1 + a * k + k * k);
                var b0 = highPass ? norm : k * k * norm;
                var b1 = highPass ? -2 * b0 : 2 * b0;
                sections.Add(new CFilterCoefficientsNet(g * b0, g * b1, g * b0, 2 * (k * k - 1) * norm, (1 - a * k + k * k) * norm));
                g = 1;
            }
            if (order % 2 == 1)
            {
                var norm = 1 / (1 + k);
                var b0 = highPass ? norm : k * norm;
                var b1 = highPass ? -b0 : b0;
                sections.Add(new CFilterCoefficientsNet(g * b0, g * b1, 0, (k - 1) * norm, 0));
            }
            return sections.ToArray();
        }
    }
}
