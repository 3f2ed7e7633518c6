// Stand-in for the HALCON .NET library (HalconDotNet), written from the project's callers in plain C#.
// 1-D edge measuring: the grey profile along a rotated rectangle, averaged across it, smoothed
// with a Gaussian, and edges at the extrema of its derivative.
using System;
using System.Collections.Generic;

namespace HalconDotNet
{
    public class HMeasure : IDisposable
    {
        private double centerRow, centerCol, phi, length1, length2;
        private bool defined;

        public HMeasure() { }

        /// <summary>
        /// Defines the measuring rectangle: the profile runs from centre - length1 to
        /// centre + length1 along phi (phi = 0 points along +column, positive phi turns
        /// counter-clockwise, toward -row) and is averaged across 2 * length2. The image size
        /// only serves precomputation in HALCON; the profile is sampled when measuring.
        /// </summary>
        public void GenMeasureRectangle2(double row, double column, double phi, double length1, double length2, HTuple width, HTuple height, string interpolation)
        {
            if (interpolation != "nearest_neighbor")
            {
                throw new HOperatorException("GenMeasureRectangle2: unsupported interpolation " + interpolation);
            }
            centerRow = row; centerCol = column; this.phi = phi;
            this.length1 = length1; this.length2 = length2;
            defined = true;
        }

        /// <summary>
        /// Edges along the profile, in profile order: positions where the derivative of the
        /// smoothed profile has a local extremum of at least threshold in magnitude. "positive"
        /// keeps dark-to-light edges, "negative" light-to-dark ones, "all" both; select "first"
        /// or "last" keeps one. Amplitudes are signed; distance holds the gaps between
        /// consecutive edges. The full pixel matrix is sampled, whatever the image's domain.
        /// </summary>
        public void MeasurePos(HImage image, double sigma, double threshold, string transition, string select, out HTuple rowEdge, out HTuple columnEdge, out HTuple amplitude, out HTuple distance)
        {
            if (!defined)
            {
                throw new HOperatorException("MeasurePos: measure object not defined");
            }
            var img = image.Image;
            // Unit vectors along the profile and across it, as (row, col).
            double ar = -Math.Sin(phi), ac = Math.Cos(phi);
            double pr = ac, pc = -ar;
            int n = (int)Math.Floor(2 * length1 + 1e-9) + 1;
            int m = (int)Math.Floor(2 * length2 + 1e-9) + 1;
            var profile = new double[n];
            for (int k = 0; k < n; k++)
            {
                double t = -length1 + k;
                double sum = 0;
                for (int j = 0; j < m; j++)
                {
                    double s = -length2 + j;
                    int r = (int)Math.Floor(centerRow + t * ar + s * pr + 0.5);
                    int c = (int)Math.Floor(centerCol + t * ac + s * pc + 0.5);
                    r = Math.Clamp(r, 0, img.Height - 1);
                    c = Math.Clamp(c, 0, img.Width - 1);
                    sum += img.Get(0, r, c);
                }
                profile[k] = sum / m;
            }
            var smooth = Smooth(profile, sigma);
            var deriv = new double[n];
            // Central differences; the profile is mirrored at its ends (as the smoothing is).
            for (int k = 0; k < n; k++) deriv[k] = 0.5 * (smooth[Math.Min(k + 1, n - 1)] - smooth[Math.Max(k - 1, 0)]);

            var pos = new List<double>();
            var amp = new List<double>();
            for (int k = 1; k < n - 1; k++)
            {
                double d = deriv[k];
                bool isMax = d >= threshold && d > deriv[k - 1] && d >= deriv[k + 1];
                bool isMin = -d >= threshold && d < deriv[k - 1] && d <= deriv[k + 1];
                if ((isMax && transition != "negative") || (isMin && transition != "positive"))
                {
                    // Sub-pixel peak of the derivative from a parabola through its neighbours.
                    double off = 0, den = deriv[k - 1] - 2 * d + deriv[k + 1];
                    if (Math.Abs(den) > 1e-12) off = Math.Clamp(0.5 * (deriv[k - 1] - deriv[k + 1]) / den, -0.5, 0.5);
                    pos.Add(-length1 + k + off);
                    amp.Add(d - 0.25 * (deriv[k - 1] - deriv[k + 1]) * off);
                }
            }
            if (select == "first" && pos.Count > 1)
            {
                pos.RemoveRange(1, pos.Count - 1); amp.RemoveRange(1, amp.Count - 1);
            }
            else if (select == "last" && pos.Count > 1)
            {
                pos.RemoveRange(0, pos.Count - 1); amp.RemoveRange(0, amp.Count - 1);
            }
            var rows = new List<double>();
            var cols = new List<double>();
            var dist = new List<double>();
            for (int i = 0; i < pos.Count; i++)
            {
                rows.Add(centerRow + pos[i] * ar);
                cols.Add(centerCol + pos[i] * ac);
                if (i > 0) dist.Add(pos[i] - pos[i - 1]);
            }
            rowEdge = HTuple.FromD(rows);
            columnEdge = HTuple.FromD(cols);
            amplitude = HTuple.FromD(amp);
            distance = HTuple.FromD(dist);
        }

        /// <summary>Gaussian smoothing of the profile, the ends mirrored.</summary>
        private static double[] Smooth(double[] p, double sigma)
        {
            int n = p.Length;
            if (sigma <= 0 || n == 0) return (double[])p.Clone();
            int rad = Math.Max(1, (int)Math.Ceiling(3 * sigma));
            var kern = new double[2 * rad + 1];
            double ks = 0;
            for (int i = -rad; i <= rad; i++) { kern[i + rad] = Math.Exp(-0.5 * i * i / (sigma * sigma)); ks += kern[i + rad]; }
            var res = new double[n];
            for (int k = 0; k < n; k++)
            {
                double s = 0;
                for (int i = -rad; i <= rad; i++)
                {
                    int j = k + i;
                    while (j < 0 || j >= n)
                    {
                        if (n == 1) { j = 0; break; }
                        j = j < 0 ? -j - 1 : 2 * n - j - 1;
                    }
                    s += kern[i + rad] * p[j];
                }
                res[k] = s / ks;
            }
            return res;
        }

        public void Dispose() { }
    }
}
