// Stand-in for Branelor.DspFilterNet (the maker's library, not served): FilterFactoryNet, which designs IIR filters: the family's analog low-pass prototype, moved to the cut-off (low- or high-pass, pre-warped) and through the bilinear transform into second-order sections; the notch is a second-order band-stop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Branelor.DspFilterNet
{
    public static class FilterFactoryNet
    {
        /// <summary>Quality factor of the notch: its stop band is Frequency / 30 wide.</summary>
        private const double NotchQ = 30;

        public static FilterNet CreateFilter(FamilyType family, FilterType type, ParamsNet param)
        {
            if (type == FilterType.NotchPass)
            {
                return CreateNotch(param);
            }

            List<Complex> zeros;
            List<Complex> poles;
            double gain;
            Prototype(family, param.Order, param.RippleDb, out zeros, out poles, out gain);

            double fs2 = 2 * param.SampleRate;
            double wc = fs2 * Math.Tan(Math.PI * param.Frequency / param.SampleRate);
            int degree = poles.Count - zeros.Count;
            if (type == FilterType.LowPass)
            {
                gain *= Math.Pow(wc, degree);
                zeros = zeros.Select(z => z * wc).ToList();
                poles = poles.Select(p => p * wc).ToList();
            }
            else
            {
                gain *= (Product(zeros.Select(z => -z)) / Product(poles.Select(p => -p))).Real;
                zeros = zeros.Select(z => wc / z).Concat(Enumerable.Repeat(Complex.Zero, degree)).ToList();
                poles = poles.Select(p => wc / p).ToList();
            }

            // Bilinear transform; zeros at infinity go to z = -1.
            gain *= (Product(zeros.Select(z => fs2 - z)) / Product(poles.Select(p => fs2 - p))).Real;
            List<Complex> zd = zeros.Select(z => (fs2 + z) / (fs2 - z))
                .Concat(Enumerable.Repeat(new Complex(-1, 0), poles.Count - zeros.Count)).ToList();
            List<Complex> pd = poles.Select(p => (fs2 + p) / (fs2 - p)).ToList();

            return new FilterNet(ToSections(Ordered(zd), Ordered(pd)), gain);
        }

        private static FilterNet CreateNotch(ParamsNet param)
        {
            double w0 = 2 * Math.PI * param.Frequency / param.SampleRate;
            double alpha = Math.Sin(w0) / (2 * NotchQ);
            double a0 = 1 + alpha;
            double[] section = { 1 / a0, -2 * Math.Cos(w0) / a0, 1 / a0, -2 * Math.Cos(w0) / a0, (1 - alpha) / a0 };
            return new FilterNet(new[] { section }, 1);
        }

        /// <summary>Zeros, poles and gain of the analog low-pass of the family with its cut-off at 1 rad/s.</summary>
        private static void Prototype(FamilyType family, int order, double rippleDb, out List<Complex> zeros, out List<Complex> poles, out double gain)
        {
            zeros = new List<Complex>();
            poles = new List<Complex>();
            int n = order;
            switch (family)
            {
                case FamilyType.Butterworth:
                    for (int m = -n + 1; m < n; m += 2)
                        poles.Add(-Complex.Exp(new Complex(0, Math.PI * m / (2 * n))));
                    gain = Product(poles.Select(p => -p)).Real;
                    break;
                case FamilyType.ChebyshevI:
                {
                    double eps = Math.Sqrt(Math.Pow(10, 0.1 * rippleDb) - 1);
                    double mu = Asinh(1 / eps) / n;
                    for (int m = -n + 1; m < n; m += 2)
                        poles.Add(-Complex.Sinh(new Complex(mu, Math.PI * m / (2 * n))));
                    gain = Product(poles.Select(p => -p)).Real;
                    if (n % 2 == 0)
                        gain /= Math.Sqrt(1 + eps * eps);
                    break;
                }
                case FamilyType.ChebyshevII:
                {
                    double de = 1 / Math.Sqrt(Math.Pow(10, 0.1 * rippleDb) - 1);
                    double mu = Asinh(1 / de) / n;
                    for (int m = -n + 1; m < n; m += 2)
                    {
                        if (m != 0)
                            zeros.Add(Complex.Conjugate(new Complex(0, 1) / Math.Sin(m * Math.PI / (2 * n))) * -1);
                        Complex p = -Complex.Exp(new Complex(0, Math.PI * m / (2 * n)));
                        poles.Add(1 / new Complex(Math.Sinh(mu) * p.Real, Math.Cosh(mu) * p.Imaginary));
                    }
                    gain = (Product(poles.Select(p => -p)) / Product(zeros.Select(z => -z))).Real;
                    break;
                }
                case FamilyType.Bessel:
                {
                    if (n > 0)
                    {
                        // Reverse Bessel polynomial, scaled so that the product of the poles is 1 (the
                        // phase normalisation: high frequencies fall off like a Butterworth's).
                        double[] coefficients = new double[n + 1];
                        for (int k = 0; k <= n; k++)
                            coefficients[k] = Math.Exp(LogFactorial(2 * n - k) - LogFactorial(k) - LogFactorial(n - k)) / Math.Pow(2, n - k);
                        double scale = Math.Pow(coefficients[0], 1.0 / n);
                        poles.AddRange(new MathNet.Numerics.Polynomial(coefficients).Roots().Select(p => p / scale));
                    }
                    gain = Product(poles.Select(p => -p)).Real;
                    break;
                }
                default:
                    throw new NotSupportedException("Filter family " + family + " is not supported.");
            }
        }

        /// <summary>Conjugate pairs first (each upper root followed by its conjugate), then the real roots.</summary>
        private static List<Complex> Ordered(List<Complex> roots)
        {
            List<Complex> result = new List<Complex>();
            foreach (Complex r in roots.Where(r => !IsReal(r) && r.Imaginary > 0))
            {
                result.Add(r);
                result.Add(Complex.Conjugate(r));
            }
            result.AddRange(roots.Where(IsReal).Select(r => new Complex(r.Real, 0)));
            return result;
        }

        private static bool IsReal(Complex r)
        {
            return Math.Abs(r.Imaginary) <= 1e-10 * Math.Max(1, r.Magnitude);
        }

        private static double[][] ToSections(List<Complex> zeros, List<Complex> poles)
        {
            List<double[]> sections = new List<double[]>();
            for (int i = 0; i < poles.Count; i += 2)
            {
                double[] b = Quadratic(zeros, i);
                double[] a = Quadratic(poles, i);
                sections.Add(new[] { b[0], b[1], b[2], a[1], a[2] });
            }
            return sections.ToArray();
        }

        /// <summary>Coefficients of (1 - r1 x)(1 - r2 x) for the roots at index and index + 1 (one root at the end of an odd list).</summary>
        private static double[] Quadratic(List<Complex> roots, int index)
        {
            if (index + 1 >= roots.Count)
                return new[] { 1, -roots[index].Real, 0 };
            Complex r1 = roots[index];
            Complex r2 = roots[index + 1];
            return new[] { 1, -(r1 + r2).Real, (r1 * r2).Real };
        }

        private static Complex Product(IEnumerable<Complex> values)
        {
            Complex result = Complex.One;
            foreach (Complex v in values)
                result *= v;
            return result;
        }

        private static double Asinh(double x)
        {
            return Math.Log(x + Math.Sqrt(x * x + 1));
        }

        private static double LogFactorial(int n)
        {
            return MathNet.Numerics.SpecialFunctions.FactorialLn(n);
        }
    }
}
