// Stand-in for the HALCON .NET library (HalconDotNet), written from the project's callers in plain C#.
// XLD contours as point lists, their robust line and circle fits, region borders as contours,
// and the stand-in's own .hobj text format (lines "row col", a line "---" between contours).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace HalconDotNet
{
    public class HXLDCont : HObject
    {
        public HXLDCont() { }

        internal HXLDCont(IEnumerable<object> items) : base(items) { }

        /// <summary>Replaces the receiver by one polyline contour through the points.</summary>
        public void GenContourPolygonXld(HTuple row, HTuple col)
        {
            Items = new List<object> { Xld.Polygon(row, col) };
        }

        /// <summary>
        /// Robust line fit per contour: total least squares, then Tukey-weighted iterations with
        /// the clipping factor times a robust sigma. The end points are the projections of the
        /// first and last contour point; the line is nr*row + nc*col = dist.
        /// </summary>
        public void FitLineContourXld(string algorithm, int maxNumPoints, int clippingEndPoints, int iterations, double clippingFactor, out HTuple rowBegin, out HTuple colBegin, out HTuple rowEnd, out HTuple colEnd, out HTuple nr, out HTuple nc, out HTuple dist)
        {
            var rb = new List<double>(); var cb = new List<double>(); var re = new List<double>(); var ce = new List<double>();
            var lnr = new List<double>(); var lnc = new List<double>(); var ld = new List<double>();
            foreach (var cont in Xld.Contours(this))
            {
                var (rows, cols) = Xld.FitPoints(cont, maxNumPoints, clippingEndPoints);
                if (rows.Length < 2)
                {
                    throw new HOperatorException("FitLineContourXld: a contour has fewer than 2 points");
                }
                int n = rows.Length;
                var w = Enumerable.Repeat(1.0, n).ToArray();
                var (a, b, d) = Xld.WeightedLine(rows, cols, w);
                bool robust = algorithm == "tukey" || algorithm == "huber";
                for (int it = 0; robust && it < iterations; it++)
                {
                    var res = new double[n];
                    for (int i = 0; i < n; i++) res[i] = a * rows[i] + b * cols[i] - d;
                    double clip = clippingFactor * Xld.RobustSigma(res);
                    if (clip <= 1e-12) break;
                    for (int i = 0; i < n; i++) w[i] = Xld.Weight(algorithm, res[i], clip);
                    if (w.Count(x => x > 0) < 2) break;
                    (a, b, d) = Xld.WeightedLine(rows, cols, w);
                }
                // Projections of the first and the last point onto the line.
                double e0 = a * rows[0] + b * cols[0] - d, e1 = a * rows[n - 1] + b * cols[n - 1] - d;
                rb.Add(rows[0] - e0 * a); cb.Add(cols[0] - e0 * b);
                re.Add(rows[n - 1] - e1 * a); ce.Add(cols[n - 1] - e1 * b);
                lnr.Add(a); lnc.Add(b); ld.Add(d);
            }
            rowBegin = HTuple.FromD(rb); colBegin = HTuple.FromD(cb);
            rowEnd = HTuple.FromD(re); colEnd = HTuple.FromD(ce);
            nr = HTuple.FromD(lnr); nc = HTuple.FromD(lnc); dist = HTuple.FromD(ld);
        }

        /// <summary>
        /// Robust geometric circle fit per contour: an algebraic start, a geometric Gauss-Newton
        /// fit, then Tukey-weighted Gauss-Newton iterations. Start and end angles are those of the
        /// first and last point (0 and 2*pi for a closed contour); pointOrder says whether the
        /// points run counter-clockwise ("positive") or clockwise ("negative") on the screen.
        /// </summary>
        public void FitCircleContourXld(string algorithm, int maxNumPoints, double maxClosureDist, int clippingEndPoints, int iterations, double clippingFactor, out HTuple row, out HTuple column, out HTuple radius, out HTuple startPhi, out HTuple endPhi, out HTuple pointOrder)
        {
            var lr = new List<double>(); var lc = new List<double>(); var lrad = new List<double>();
            var ls = new List<double>(); var le = new List<double>(); var lo = new List<object>();
            foreach (var cont in Xld.Contours(this))
            {
                int m = cont.Rows.Length;
                bool closed = m > 2 && Math.Sqrt(Sq(cont.Rows[0] - cont.Rows[m - 1]) + Sq(cont.Cols[0] - cont.Cols[m - 1])) <= maxClosureDist;
                // A closed contour repeats its first point at the end: fit each point once.
                var pts = closed ? new ContData(cont.Rows.Take(m - 1).ToArray(), cont.Cols.Take(m - 1).ToArray()) : cont;
                var (rows, cols) = Xld.FitPoints(pts, maxNumPoints, closed ? 0 : clippingEndPoints);
                if (rows.Length < 3)
                {
                    throw new HOperatorException("FitCircleContourXld: a contour has fewer than 3 points");
                }
                int n = rows.Length;
                var w = Enumerable.Repeat(1.0, n).ToArray();
                var (cr, cc, rad) = Xld.AlgebraicCircle(rows, cols);
                bool geometric = algorithm.StartsWith("geo");
                if (geometric) (cr, cc, rad) = Xld.GeometricCircle(rows, cols, w, cr, cc, rad);
                string weighting = algorithm.StartsWith("geo") ? algorithm.Substring(3) : algorithm.StartsWith("alge") ? algorithm.Substring(4) : algorithm;
                bool robust = weighting == "tukey" || weighting == "huber";
                for (int it = 0; robust && it < iterations; it++)
                {
                    var res = new double[n];
                    for (int i = 0; i < n; i++) res[i] = Math.Sqrt(Sq(rows[i] - cr) + Sq(cols[i] - cc)) - rad;
                    double clip = clippingFactor * Xld.RobustSigma(res);
                    if (clip <= 1e-12) break;
                    for (int i = 0; i < n; i++) w[i] = Xld.Weight(weighting, res[i], clip);
                    if (w.Count(x => x > 0) < 3) break;
                    (cr, cc, rad) = geometric ? Xld.GeometricCircle(rows, cols, w, cr, cc, rad) : Xld.AlgebraicCircle(rows, cols, w);
                }
                lr.Add(cr); lc.Add(cc); lrad.Add(rad);
                // Signed area with x = col and y = -row: positive means counter-clockwise on the screen.
                double area = 0;
                for (int i = 0; i < m; i++)
                {
                    int j = (i + 1) % m;
                    area += cont.Cols[i] * -cont.Rows[j] - cont.Cols[j] * -cont.Rows[i];
                }
                lo.Add(area >= 0 ? "positive" : "negative");
                if (closed)
                {
                    ls.Add(0.0); le.Add(2 * Math.PI);
                }
                else
                {
                    ls.Add(Math.Atan2(-(rows[0] - cr), cols[0] - cc));
                    le.Add(Math.Atan2(-(rows[n - 1] - cr), cols[n - 1] - cc));
                }
            }
            row = HTuple.FromD(lr); column = HTuple.FromD(lc); radius = HTuple.FromD(lrad);
            startPhi = HTuple.FromD(ls); endPhi = HTuple.FromD(le); pointOrder = HTuple.FromO(lo);
        }

        /// <summary>"margin": per contour, the region of the pixels the polyline passes through.</summary>
        public HRegion GenRegionContourXld(string mode)
        {
            if (mode != "margin")
            {
                throw new HOperatorException("GenRegionContourXld: unsupported mode " + mode);
            }
            return new HRegion(Xld.Contours(this).Select(c => (object)Xld.Margin(c)).ToList());
        }

        /// <summary>Every contour point mapped through the affine matrix.</summary>
        public HXLDCont AffineTransContourXld(HHomMat2D homMat2D)
        {
            var res = new List<object>();
            foreach (var c in Xld.Contours(this))
            {
                var rows = new double[c.Rows.Length];
                var cols = new double[c.Cols.Length];
                for (int i = 0; i < rows.Length; i++) (rows[i], cols[i]) = homMat2D.Map(c.Rows[i], c.Cols[i]);
                res.Add(new ContData(rows, cols));
            }
            return new HXLDCont(res);
        }

        private static double Sq(double x) => x * x;
    }

    public partial class HRegion
    {
        /// <summary>
        /// "border": the outer border of each connected part of each region, as a closed contour
        /// along the pixel boundaries (HALCON's border mode); holes are not traced.
        /// </summary>
        public HXLDCont GenContourRegionXld(string mode)
        {
            return new HXLDCont(Xld.BorderContours(this, mode));
        }
    }

    public partial class HObject
    {
        /// <summary>Loads the stand-in's .hobj text (points "row col", "---" between contours) into the receiver.</summary>
        public void ReadObject(string fileName)
        {
            var items = new List<object>();
            var rows = new List<double>();
            var cols = new List<double>();
            foreach (var raw in File.ReadAllLines(fileName))
            {
                string line = raw.Trim();
                if (line.Length == 0) continue;
                if (line.StartsWith("---"))
                {
                    items.Add(new ContData(rows.ToArray(), cols.ToArray()));
                    rows.Clear(); cols.Clear();
                    continue;
                }
                var parts = line.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2)
                {
                    throw new HOperatorException("ReadObject: bad line in " + fileName + ": " + line);
                }
                rows.Add(double.Parse(parts[0], CultureInfo.InvariantCulture));
                cols.Add(double.Parse(parts[1], CultureInfo.InvariantCulture));
            }
            if (rows.Count > 0 || items.Count == 0) items.Add(new ContData(rows.ToArray(), cols.ToArray()));
            Items = items;
        }
    }

    /// <summary>Contour helpers shared by HXLDCont, HRegion and HOperatorSet.</summary>
    internal static class Xld
    {
        public static IEnumerable<ContData> Contours(HObject obj) => obj.Items.OfType<ContData>();

        public static ContData Polygon(HTuple row, HTuple col)
        {
            var r = row.ToDArr();
            var c = col.ToDArr();
            if (r.Length != c.Length)
            {
                throw new HOperatorException("GenContourPolygonXld: row and column counts differ");
            }
            return new ContData(r, c);
        }

        /// <summary>The points a fit uses: end points clipped, then at most maxNumPoints spread evenly.</summary>
        public static (double[] Rows, double[] Cols) FitPoints(ContData c, int maxNumPoints, int clippingEndPoints)
        {
            int k = Math.Max(0, clippingEndPoints);
            var rows = c.Rows.Skip(k).Take(Math.Max(0, c.Rows.Length - 2 * k)).ToArray();
            var cols = c.Cols.Skip(k).Take(Math.Max(0, c.Cols.Length - 2 * k)).ToArray();
            if (maxNumPoints > 1 && rows.Length > maxNumPoints)
            {
                var idx = Enumerable.Range(0, maxNumPoints).Select(i => (int)Math.Round(i * (rows.Length - 1.0) / (maxNumPoints - 1))).ToArray();
                rows = idx.Select(i => rows[i]).ToArray();
                cols = idx.Select(i => cols[i]).ToArray();
            }
            return (rows, cols);
        }

        /// <summary>Robust standard deviation of residuals: median of |r| / 0.6745.</summary>
        public static double RobustSigma(double[] res)
        {
            var a = res.Select(Math.Abs).OrderBy(x => x).ToArray();
            if (a.Length == 0) return 0;
            double med = a.Length % 2 == 1 ? a[a.Length / 2] : 0.5 * (a[a.Length / 2 - 1] + a[a.Length / 2]);
            return med / 0.6745;
        }

        public static double Weight(string kind, double r, double clip)
        {
            double a = Math.Abs(r);
            if (kind == "huber") return a <= clip ? 1 : clip / a;
            if (a >= clip) return 0;
            double t = 1 - (r / clip) * (r / clip);
            return t * t;
        }

        /// <summary>Weighted total least squares line: unit normal (a, b) and d with a*row + b*col = d.</summary>
        public static (double A, double B, double D) WeightedLine(double[] rows, double[] cols, double[] w)
        {
            double sw = 0, mr = 0, mc = 0;
            for (int i = 0; i < rows.Length; i++) { sw += w[i]; mr += w[i] * rows[i]; mc += w[i] * cols[i]; }
            mr /= sw; mc /= sw;
            double srr = 0, scc = 0, src = 0;
            for (int i = 0; i < rows.Length; i++)
            {
                double dr = rows[i] - mr, dc = cols[i] - mc;
                srr += w[i] * dr * dr; scc += w[i] * dc * dc; src += w[i] * dr * dc;
            }
            // Direction of the line = eigenvector of the largest eigenvalue of the scatter matrix.
            double theta = 0.5 * Math.Atan2(2 * src, srr - scc);
            double ur = Math.Cos(theta), uc = Math.Sin(theta);
            double a = -uc, b = ur;
            return (a, b, a * mr + b * mc);
        }

        /// <summary>Algebraic (Kasa) circle fit, optionally weighted.</summary>
        public static (double Row, double Col, double Radius) AlgebraicCircle(double[] rows, double[] cols, double[] w = null)
        {
            // Minimise sum w (r^2 + c^2 + D r + E c + F)^2, centred for numerical stability.
            int n = rows.Length;
            double sw = 0, mr = 0, mc = 0;
            for (int i = 0; i < n; i++) { double wi = w?[i] ?? 1; sw += wi; mr += wi * rows[i]; mc += wi * cols[i]; }
            mr /= sw; mc /= sw;
            var m = new double[3, 3];
            var v = new double[3];
            for (int i = 0; i < n; i++)
            {
                double wi = w?[i] ?? 1;
                double x = rows[i] - mr, y = cols[i] - mc, z = -(x * x + y * y);
                double[] p = { x, y, 1 };
                for (int j = 0; j < 3; j++)
                {
                    v[j] += wi * p[j] * z;
                    for (int k = 0; k < 3; k++) m[j, k] += wi * p[j] * p[k];
                }
            }
            var s = Solve3(m, v);
            if (s == null) return (mr, mc, 0);
            double cr = -s[0] / 2, cc = -s[1] / 2;
            double rad = Math.Sqrt(Math.Max(0, cr * cr + cc * cc - s[2]));
            return (cr + mr, cc + mc, rad);
        }

        /// <summary>Weighted geometric circle fit by Gauss-Newton on the distances to the circle.</summary>
        public static (double Row, double Col, double Radius) GeometricCircle(double[] rows, double[] cols, double[] w, double cr, double cc, double rad)
        {
            for (int step = 0; step < 50; step++)
            {
                var m = new double[3, 3];
                var v = new double[3];
                for (int i = 0; i < rows.Length; i++)
                {
                    if (w[i] <= 0) continue;
                    double dr = rows[i] - cr, dc = cols[i] - cc;
                    double rho = Math.Sqrt(dr * dr + dc * dc);
                    if (rho < 1e-12) continue;
                    double res = rho - rad;
                    double[] j = { -dr / rho, -dc / rho, -1 };
                    for (int a = 0; a < 3; a++)
                    {
                        v[a] -= w[i] * j[a] * res;
                        for (int b = 0; b < 3; b++) m[a, b] += w[i] * j[a] * j[b];
                    }
                }
                var delta = Solve3(m, v);
                if (delta == null) break;
                cr += delta[0]; cc += delta[1]; rad += delta[2];
                if (Math.Abs(delta[0]) + Math.Abs(delta[1]) + Math.Abs(delta[2]) < 1e-9) break;
            }
            return (cr, cc, Math.Abs(rad));
        }

        private static double[] Solve3(double[,] m, double[] v)
        {
            var a = new double[3, 4];
            for (int i = 0; i < 3; i++) { for (int j = 0; j < 3; j++) a[i, j] = m[i, j]; a[i, 3] = v[i]; }
            for (int col = 0; col < 3; col++)
            {
                int piv = col;
                for (int r = col + 1; r < 3; r++) if (Math.Abs(a[r, col]) > Math.Abs(a[piv, col])) piv = r;
                if (Math.Abs(a[piv, col]) < 1e-12) return null;
                for (int j = 0; j < 4; j++) (a[col, j], a[piv, j]) = (a[piv, j], a[col, j]);
                for (int r = 0; r < 3; r++)
                {
                    if (r == col) continue;
                    double f = a[r, col] / a[col, col];
                    for (int j = col; j < 4; j++) a[r, j] -= f * a[col, j];
                }
            }
            return new[] { a[0, 3] / a[0, 0], a[1, 3] / a[1, 1], a[2, 3] / a[2, 2] };
        }

        /// <summary>
        /// The pixels a polyline passes through. A coordinate lying exactly on a pixel boundary
        /// (x.5) takes the pixels on both sides, so a border contour gives the region's own
        /// border pixels as well as the ring just outside.
        /// </summary>
        public static RegionData Margin(ContData c)
        {
            var pts = new HashSet<(int, int)>();
            int n = c.Rows.Length;
            for (int i = 0; i < n; i++)
            {
                if (i == n - 1)
                {
                    if (n == 1) AddPixels(pts, c.Rows[0], c.Cols[0]);
                    break;
                }
                double r0 = c.Rows[i], c0 = c.Cols[i], r1 = c.Rows[i + 1], c1 = c.Cols[i + 1];
                int steps = Math.Max(1, (int)Math.Ceiling(Math.Max(Math.Abs(r1 - r0), Math.Abs(c1 - c0)) * 4));
                for (int s = 0; s <= steps; s++)
                {
                    double t = (double)s / steps;
                    AddPixels(pts, r0 + t * (r1 - r0), c0 + t * (c1 - c0));
                }
            }
            return RegionData.FromPoints(pts);
        }

        private static void AddPixels(HashSet<(int, int)> pts, double r, double c)
        {
            foreach (int pr in Nearest(r))
                foreach (int pc in Nearest(c))
                    pts.Add((pr, pc));
        }

        private static IEnumerable<int> Nearest(double x)
        {
            double f = Math.Floor(x);
            if (Math.Abs(x - f - 0.5) < 1e-9)
            {
                yield return (int)f;
                yield return (int)f + 1;
            }
            else
            {
                yield return (int)Math.Floor(x + 0.5);
            }
        }

        /// <summary>
        /// Outer border contours of every 8-connected part of every region in obj, along the pixel
        /// boundaries, closed (the first point repeated at the end), clockwise on the screen.
        /// </summary>
        public static List<object> BorderContours(HObject obj, string mode)
        {
            if (mode != "border")
            {
                throw new HOperatorException("GenContourRegionXld: unsupported mode " + mode);
            }
            var res = new List<object>();
            foreach (var region in obj.Regions())
            {
                if (region.IsEmpty) continue;
                var mask = region.ToMask(out int row0, out int col0, 1);
                int h = mask.GetLength(0), w = mask.GetLength(1);
                var label = new int[h, w];
                int next = 0;
                for (int r = 0; r < h; r++)
                {
                    for (int c = 0; c < w; c++)
                    {
                        if (!mask[r, c] || label[r, c] != 0) continue;
                        next++;
                        // Label the 8-connected part, then trace its outer border from its first
                        // pixel (top-most, then left-most), which lies on the outer border.
                        var stack = new Stack<(int, int)>();
                        stack.Push((r, c));
                        label[r, c] = next;
                        while (stack.Count > 0)
                        {
                            var (pr, pc) = stack.Pop();
                            for (int dr = -1; dr <= 1; dr++)
                                for (int dc = -1; dc <= 1; dc++)
                                {
                                    int qr = pr + dr, qc = pc + dc;
                                    if (qr < 0 || qc < 0 || qr >= h || qc >= w || !mask[qr, qc] || label[qr, qc] != 0) continue;
                                    label[qr, qc] = next;
                                    stack.Push((qr, qc));
                                }
                        }
                        res.Add(TraceOuter(label, next, r, c, row0, col0));
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Crack following around the part labelled id, keeping it on the right: corners (y, x)
        /// are the top-left corners of pixel (y, x); at each corner turn left if the pixel ahead
        /// left belongs to the part (this joins diagonal neighbours), else go straight if the
        /// pixel ahead right does, else turn right.
        /// </summary>
        private static ContData TraceOuter(int[,] label, int id, int sr, int sc, int row0, int col0)
        {
            int h = label.GetLength(0), w = label.GetLength(1);
            bool In(int r, int c) => r >= 0 && c >= 0 && r < h && c < w && label[r, c] == id;
            var rows = new List<double>();
            var cols = new List<double>();
            int y = sr, x = sc, dy = 0, dx = 1;
            int startY = y, startX = x;
            do
            {
                rows.Add(y - 0.5 + row0);
                cols.Add(x - 0.5 + col0);
                y += dy; x += dx;
                int ly = -dx, lx = dy;   // left of the heading
                int ry = dx, rx = -dy;   // right of the heading
                bool aheadLeft = In(y + (dy + ly - 1) / 2, x + (dx + lx - 1) / 2);
                bool aheadRight = In(y + (dy + ry - 1) / 2, x + (dx + rx - 1) / 2);
                if (aheadLeft) { dy = ly; dx = lx; }
                else if (!aheadRight) { dy = ry; dx = rx; }
            }
            while (!(y == startY && x == startX && dy == 0 && dx == 1));
            rows.Add(rows[0]);
            cols.Add(cols[0]);
            return new ContData(rows.ToArray(), cols.ToArray());
        }
    }
}
