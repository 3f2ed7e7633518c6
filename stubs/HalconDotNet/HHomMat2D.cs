// Stand-in for the HALCON .NET library (HalconDotNet), written from the project's callers in plain C#.
// HHomMat2D: a 2D affine matrix in HALCON's hom_mat2d order [h00,h01,h02,h10,h11,h12], applied to
// (row, col): row' = h00*row + h01*col + h02, col' = h10*row + h11*col + h12.
// A positive angle turns counter-clockwise on screen (rows point down), as in hom_mat2d_rotate.
using System;
using System.Linq;

namespace HalconDotNet
{
    public class HHomMat2D
    {
        internal double[] M;

        /// <summary>The identity.</summary>
        public HHomMat2D()
        {
            M = new double[] { 1, 0, 0, 0, 1, 0 };
        }

        public HHomMat2D(HTuple tuple)
        {
            if (tuple.Length != 6) throw new HOperatorException("a hom_mat2d needs 6 values, got " + tuple.Length);
            M = tuple.ToDArr();
        }

        private HHomMat2D(double[] m) { M = m; }

        public static implicit operator HTuple(HHomMat2D m) => HTuple.FromD(m.M);

        internal (double Row, double Col) Map(double row, double col)
            => (M[0] * row + M[1] * col + M[2], M[3] * row + M[4] * col + M[5]);

        /// <summary>Rotates by angle2 - angle1 about (row1, column1), then moves (row1, column1) to (row2, column2).</summary>
        public void VectorAngleToRigid(double row1, double column1, double angle1, double row2, double column2, double angle2)
        {
            double a = angle2 - angle1, c = Math.Cos(a), s = Math.Sin(a);
            M = new double[] { c, -s, row2 - c * row1 + s * column1, s, c, column2 - s * row1 - c * column1 };
        }

        public HRegion AffineTransRegion(HRegion region, string interpolate)
            => new HRegion(region.Regions().Select(r => (object)TransRegion(r, this)).ToList());

        /// <summary>
        /// The region mapped by m, nearest neighbour in HALCON's pixel convention (pixel (r, c) covers
        /// [r, r+1) x [c, c+1)): each pixel of the target bounding box takes the source pixel its centre maps back to.
        /// </summary>
        internal static RegionData TransRegion(RegionData r, HHomMat2D m)
        {
            if (r.IsEmpty) return RegionData.Empty;
            var inv = m.HomMat2dInvert();
            var mask = r.ToMask(out int row0, out int col0);
            int h = mask.GetLength(0), w = mask.GetLength(1);
            double minR = double.MaxValue, maxR = double.MinValue, minC = double.MaxValue, maxC = double.MinValue;
            foreach (var (cr, cc) in new[] { (row0, col0), (row0, col0 + w), (row0 + h, col0), (row0 + h, col0 + w) })
            {
                var (tr, tc) = m.Map(cr, cc);
                minR = Math.Min(minR, tr); maxR = Math.Max(maxR, tr);
                minC = Math.Min(minC, tc); maxC = Math.Max(maxC, tc);
            }
            int r0 = (int)Math.Floor(minR) - 1, r1 = (int)Math.Ceiling(maxR) + 1;
            int c0 = (int)Math.Floor(minC) - 1, c1 = (int)Math.Ceiling(maxC) + 1;
            return RegionData.FromPredicate(r0, c0, r1, c1, (tr, tc) =>
            {
                var (sr, sc) = inv.Map(tr + 0.5, tc + 0.5);
                int pr = (int)Math.Floor(sr) - row0, pc = (int)Math.Floor(sc) - col0;
                return pr >= 0 && pr < h && pc >= 0 && pc < w && mask[pr, pc];
            });
        }

        /// <summary>Maps a pixel in HALCON's pixel convention: +0.5 before the transform, -0.5 after.</summary>
        public void AffineTransPixel(double row, double col, out double rowTrans, out double colTrans)
        {
            var (r, c) = Map(row + 0.5, col + 0.5);
            rowTrans = r - 0.5;
            colTrans = c - 0.5;
        }

        public double AffineTransPoint2d(double px, double py, out double qy)
        {
            var (qx, y) = Map(px, py);
            qy = y;
            return qx;
        }

        public HHomMat2D HomMat2dInvert()
        {
            double det = M[0] * M[4] - M[1] * M[3];
            if (Math.Abs(det) < 1e-300) throw new HOperatorException("hom_mat2d is singular");
            double a = M[4] / det, b = -M[1] / det, c = -M[3] / det, d = M[0] / det;
            return new HHomMat2D(new double[] { a, b, -(a * M[2] + b * M[5]), c, d, -(c * M[2] + d * M[5]) });
        }

        /// <summary>
        /// Decomposes the matrix as translation * rotation(phi) * slant(theta) * scale(sx, sy), with the slant
        /// [[1, -sin theta], [0, cos theta]]; returns sx.
        /// </summary>
        public double HomMat2dToAffinePar(out double sy, out double phi, out double theta, out double tx, out double ty)
        {
            double sx = Math.Sqrt(M[0] * M[0] + M[3] * M[3]);
            if (sx == 0) throw new HOperatorException("hom_mat2d is singular");
            phi = Math.Atan2(M[3], M[0]);
            double c = Math.Cos(phi), s = Math.Sin(phi);
            // second column turned back by phi: (-sy*sin(theta), sy*cos(theta))
            double u0 = c * M[1] + s * M[4], u1 = -s * M[1] + c * M[4];
            double det = M[0] * M[4] - M[1] * M[3];
            sy = Math.Sqrt(u0 * u0 + u1 * u1) * (det < 0 ? -1 : 1);
            if (sy == 0) throw new HOperatorException("hom_mat2d is singular");
            theta = Math.Atan2(-u0 / sy, u1 / sy);
            tx = M[2];
            ty = M[5];
            return sx;
        }

        /// <summary>Least-squares affine map taking (px, py) to (qx, qy), from at least 3 point pairs.</summary>
        public void VectorToHomMat2d(HTuple px, HTuple py, HTuple qx, HTuple qy)
        {
            double[] x = px.ToDArr(), y = py.ToDArr(), u = qx.ToDArr(), v = qy.ToDArr();
            int n = x.Length;
            if (y.Length != n || u.Length != n || v.Length != n) throw new HOperatorException("point tuples of different lengths");
            if (n < 3) throw new HOperatorException("vector_to_hom_mat2d needs at least 3 point pairs");
            // normal equations A^T A h = A^T b with the rows (x, y, 1)
            var ata = new double[3, 3];
            var atu = new double[3];
            var atv = new double[3];
            for (int i = 0; i < n; i++)
            {
                double[] a = { x[i], y[i], 1 };
                for (int j = 0; j < 3; j++)
                {
                    for (int k = 0; k < 3; k++) ata[j, k] += a[j] * a[k];
                    atu[j] += a[j] * u[i];
                    atv[j] += a[j] * v[i];
                }
            }
            double[] hu = Solve3(ata, atu), hv = Solve3(ata, atv);
            M = new double[] { hu[0], hu[1], hu[2], hv[0], hv[1], hv[2] };
        }

        private static double[] Solve3(double[,] a0, double[] b0)
        {
            var a = (double[,])a0.Clone();
            var b = (double[])b0.Clone();
            double scale = 0;
            foreach (var e in a0) scale = Math.Max(scale, Math.Abs(e));
            for (int col = 0; col < 3; col++)
            {
                int piv = col;
                for (int r = col + 1; r < 3; r++) if (Math.Abs(a[r, col]) > Math.Abs(a[piv, col])) piv = r;
                if (Math.Abs(a[piv, col]) <= 1e-12 * scale) throw new HOperatorException("the points are collinear");
                for (int k = 0; k < 3; k++) (a[col, k], a[piv, k]) = (a[piv, k], a[col, k]);
                (b[col], b[piv]) = (b[piv], b[col]);
                for (int r = 0; r < 3; r++)
                {
                    if (r == col) continue;
                    double f = a[r, col] / a[col, col];
                    for (int k = 0; k < 3; k++) a[r, k] -= f * a[col, k];
                    b[r] -= f * b[col];
                }
            }
            return new[] { b[0] / a[0, 0], b[1] / a[1, 1], b[2] / a[2, 2] };
        }
    }
}
