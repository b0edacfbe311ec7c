// Stand-in for Branelor.DspFilterNet (the maker's library, not served): FilterNet, an IIR filter run as a cascade of second-order sections (direct form II transposed, in double), keeping its state from one call of Process to the next.
using System;

namespace Branelor.DspFilterNet
{
    public class FilterNet
    {
        // Per section: b0, b1, b2, a1, a2 (a0 = 1).
        private readonly double[][] sections;
        private readonly double gain;
        private readonly double[][] state;

        internal FilterNet(double[][] sections, double gain)
        {
            this.sections = sections;
            this.gain = gain;
            state = new double[sections.Length][];
            for (int i = 0; i < sections.Length; i++)
            {
                state[i] = new double[2];
            }
        }

        /// <summary>Filters the samples in place, rounding the output to whole values.</summary>
        public void Process(int[] data)
        {
            for (int n = 0; n < data.Length; n++)
            {
                double x = data[n] * gain;
                for (int i = 0; i < sections.Length; i++)
                {
                    double[] c = sections[i];
                    double[] s = state[i];
                    double y = c[0] * x + s[0];
                    s[0] = c[1] * x - c[3] * y + s[1];
                    s[1] = c[2] * x - c[4] * y;
                    x = y;
                }
                data[n] = (int)Math.Round(x);
            }
        }

        /// <summary>Forgets the past samples.</summary>
        public void ResetState()
        {
            foreach (double[] s in state)
            {
                Array.Clear(s, 0, s.Length);
            }
        }
    }
}
