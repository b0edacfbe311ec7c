// Stand-in for Branelor.NrLib (the maker's library, not served): CNrFitNet, least-squares curve fitting
// (Levenberg-Marquardt with a numerical Jacobian) and evaluation of the fitted curve.
using System;

namespace Branelor.NrLib
{
    public static class CNrFitNet
    {
        private const int maxIterations = 500;

        /// <summary>
        /// Fits the curve to the points; coef gets the coefficients and redChiSquare the sum of the
        /// squared residuals divided by the degrees of freedom. False when the fit does not converge
        /// or there are no more points than coefficients.
        /// </summary>
        public static bool FitIOCurve(double[] x, double[] y, EnFitFunctionNet function, CFitStartParametersNet start, ref double[] coef, ref double redChiSquare)
        {
            int n = x.Length;
            const int m = 4;
            if (n <= m || y.Length != n)
                return false;

            int iMin = 0, iMax = 0;
            for (int i = 1; i < n; i++)
            {
                if (x[i] < x[iMin]) iMin = i;
                if (x[i] > x[iMax]) iMax = i;
            }
            double[] p = { y[iMin], y[iMax], (x[iMin] + x[iMax]) / 2, 1.0 };
            double lambda = 1e-3;
            double ssr = Ssr(x, y, p);
            bool converged = false;

            for (int iter = 0; iter < maxIterations && !converged; iter++)
            {
                // Jacobian of the residuals by forward differences
                double[,] jac = new double[n, m];
                double[] r = new double[n];
                for (int i = 0; i < n; i++)
                    r[i] = y[i] - Logistic(x[i], p);
                for (int j = 0; j < m; j++)
                {
                    double h = 1e-6 * Math.Max(Math.Abs(p[j]), 1e-3);
                    double[] q = (double[])p.Clone();
                    q[j] += h;
                    for (int i = 0; i < n; i++)
                        jac[i, j] = (Logistic(x[i], q) - Logistic(x[i], p)) / h;
                }
                double[,] a = new double[m, m];
                double[] g = new double[m];
                for (int j = 0; j < m; j++)
                {
                    for (int i = 0; i < n; i++)
                        g[j] += jac[i, j] * r[i];
                    for (int k = 0; k < m; k++)
                        for (int i = 0; i < n; i++)
                            a[j, k] += jac[i, j] * jac[i, k];
                }

                bool improved = false;
                while (!improved && lambda < 1e12)
                {
                    double[,] b = (double[,])a.Clone();
                    for (int j = 0; j < m; j++)
                        b[j, j] += lambda * Math.Max(a[j, j], 1e-12);
                    double[] step = Solve(b, g);
                    if (step == null)
                    {
                        lambda *= 10;
                        continue;
                    }
                    double[] q = new double[m];
                    for (int j = 0; j < m; j++)
                        q[j] = p[j] + step[j];
                    double newSsr = Ssr(x, y, q);
                    if (!double.IsNaN(newSsr) && newSsr <= ssr)
                    {
                        converged = ssr - newSsr <= 1e-12 * Math.Max(ssr, 1e-300);
                        p = q;
                        ssr = newSsr;
                        lambda = Math.Max(lambda / 10, 1e-12);
                        improved = true;
                    }
                    else
                    {
                        lambda *= 10;
                    }
                }
                if (!improved)
                    converged = true;
            }

            if (!converged || double.IsNaN(ssr) || double.IsInfinity(ssr))
                return false;
            coef = p;
            redChiSquare = ssr / (n - m);
            return true;
        }

        /// <summary>The logistic curve with the coefficients { A1, A2, x0, p } at each x.</summary>
        public static double[] GetLogisticCurve(double[] x, double[] coef)
        {
            double[] y = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
                y[i] = Logistic(x[i], coef);
            return y;
        }

        private static double Logistic(double x, double[] c)
        {
            return c[1] + (c[0] - c[1]) / (1 + Math.Pow(x / c[2], c[3]));
        }

        private static double Ssr(double[] x, double[] y, double[] p)
        {
            double sum = 0;
            for (int i = 0; i < x.Length; i++)
            {
                double d = y[i] - Logistic(x[i], p);
                sum += d * d;
            }
            return sum;
        }

        /// <summary>Solves a x = b by Gaussian elimination with pivoting; null when a is singular.</summary>
        private static double[] Solve(double[,] a, double[] b)
        {
            int n = b.Length;
            double[,] m = (double[,])a.Clone();
            double[] v = (double[])b.Clone();
            for (int c = 0; c < n; c++)
            {
                int piv = c;
                for (int r = c + 1; r < n; r++)
                    if (Math.Abs(m[r, c]) > Math.Abs(m[piv, c])) piv = r;
                if (Math.Abs(m[piv, c]) < 1e-300)
                    return null;
                for (int k = 0; k < n; k++) { double t = m[c, k]; m[c, k] = m[piv, k]; m[piv, k] = t; }
                double tv = v[c]; v[c] = v[piv]; v[piv] = tv;
                for (int r = c + 1; r < n; r++)
                {
                    double f = m[r, c] / m[c, c];
                    for (int k = c; k < n; k++) m[r, k] -= f * m[c, k];
                    v[r] -= f * v[c];
                }
            }
            double[] s = new double[n];
            for (int r = n - 1; r >= 0; r--)
            {
                double sum = v[r];
                for (int k = r + 1; k < n; k++) sum -= m[r, k] * s[k];
                s[r] = sum / m[r, r];
            }
            return s;
        }
    }
}
