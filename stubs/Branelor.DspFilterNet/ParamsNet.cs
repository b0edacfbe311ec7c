// Stand-in for Branelor.DspFilterNet (the maker's library, not served): ParamsNet, the design parameters of a filter.
namespace Branelor.DspFilterNet
{
    public class ParamsNet
    {
        /// <summary>Samples per second.</summary>
        public double SampleRate { get; set; }

        public int Order { get; set; }

        /// <summary>Cut-off (or notch) frequency in Hz.</summary>
        public double Frequency { get; set; }

        /// <summary>Pass-band ripple (Chebyshev I) or stop-band attenuation (Chebyshev II) in dB.</summary>
        public double RippleDb { get; set; }
    }
}
