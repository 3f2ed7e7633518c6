using System;
using System.Collections.Generic;
using System.Linq;

namespace Sense.Algorithm.PCB
{
    /// <summary>
    /// Maps pixel positions to real positions from a set of calibration pairs: a least-squares
    /// quadratic in (row, column) for each real coordinate, plus the residuals of the nearest
    /// calibration points, weighted by inverse squared distance, so that each calibration point
    /// maps exactly to its real position and positions between them are interpolated.
    /// </summary>
    public class FastCoordinateTransformer
    {
        private const int Nearest = 4;
        private CalibrationPoint[] points;
        private double[] resRow, resCol, coefRow, coefCol;
        private double row0, col0, scale = 1;

        /// <summary>
        /// Builds the mapping from the calibration pairs. Throws when there are none.
        /// </summary>
        public void Initialize(List<CalibrationPoint> points)
        {
            if (points == null || points.Count == 0) throw new ArgumentException("no calibration points", nameof(points));
            var pts = points.ToArray();
            // Centred and scaled pixel coordinates keep the quadratic terms well conditioned.
            row0 = pts.Average(p => p.PixelRow);
            col0 = pts.Average(p => p.PixelCol);
            double spread = pts.Max(p => Math.Max(Math.Abs(p.PixelRow - row0), Math.Abs(p.PixelCol - col0)));
            scale = spread > 0 ? spread : 1;
            coefRow = Fit(pts, p => p.RealRow);
            coefCol = Fit(pts, p => p.RealCol);
            resRow = pts.Select(p => p.RealRow - Eval(coefRow, p.PixelRow, p.PixelCol)).ToArray();
            resCol = pts.Select(p => p.RealCol - Eval(coefCol, p.PixelRow, p.PixelCol)).ToArray();
            this.points = pts;
        }

        /// <summary>
        /// The real (row, column) of a pixel position.
        /// </summary>
        public (double, double) Transform(double row, double col)
        {
            if (points == null) throw new InvalidOperationException("FastCoordinateTransformer is not initialised");
            double realRow = Eval(coefRow, row, col), realCol = Eval(coefCol, row, col);
            var near = Enumerable.Range(0, points.Length)
                .Select(i => (I: i, D2: Sq(points[i].PixelRow - row) + Sq(points[i].PixelCol - col)))
                .OrderBy(t => t.D2).Take(Nearest).ToArray();
            if (near[0].D2 < 1e-12) return (realRow + resRow[near[0].I], realCol + resCol[near[0].I]);
            double sw = near.Sum(t => 1 / t.D2);
            realRow += near.Sum(t => resRow[t.I] / t.D2) / sw;
            realCol += near.Sum(t => resCol[t.I] / t.D2) / sw;
            return (realRow, realCol);
        }

        private static double Sq(double v) => v * v;

        private double[] Terms(double row, double col)
        {
            double r = (row - row0) / scale, c = (col - col0) / scale;
            return new[] { 1, r, c, r * r, r * c, c * c };
        }

        private double Eval(double[] coef, double row, double col)
        {
            var t = Terms(row, col);
            return t.Select((v, k) => v * coef[k]).Sum();
        }

        /// <summary>
        /// Least squares of the quadratic terms by the normal equations, eliminated term by term in
        /// order: a term the points cannot tell from the ones before it (few points, all in one line,
        /// only two rows) is left out, so lower-order terms are kept first.
        /// </summary>
        private double[] Fit(CalibrationPoint[] pts, Func<CalibrationPoint, double> value)
        {
            const int m = 6;
            var a = new double[m, m + 1];
            foreach (var p in pts)
            {
                var t = Terms(p.PixelRow, p.PixelCol);
                double v = value(p);
                for (int j = 0; j < m; j++)
                {
                    for (int k = 0; k < m; k++) a[j, k] += t[j] * t[k];
                    a[j, m] += t[j] * v;
                }
            }
            var diag = Enumerable.Range(0, m).Select(j => a[j, j]).ToArray();
            var coef = new double[m];
            var used = new bool[m];
            for (int k = 0; k < m; k++)
            {
                if (a[k, k] <= 1e-9 * diag[k]) continue;
                used[k] = true;
                for (int r = 0; r < m; r++)
                {
                    if (r == k) continue;
                    double f = a[r, k] / a[k, k];
                    for (int c = k; c <= m; c++) a[r, c] -= f * a[k, c];
                }
            }
            for (int k = 0; k < m; k++) coef[k] = used[k] ? a[k, m] / a[k, k] : 0;
            return coef;
        }
    }
}
