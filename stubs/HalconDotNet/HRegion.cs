// Stand-in for the HALCON .NET library (HalconDotNet), written from the project's callers in plain C#.
// HRegion: a tuple of regions (pixel runs), with the region operators the project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public partial class HRegion : HObject
    {
        public HRegion() { }

        internal HRegion(IEnumerable<object> items) : base(items) { }

        public HRegion(HObject obj) : base(obj.Regions().Cast<object>()) { }

        public HRegion(double row1, double column1, double row2, double column2)
        {
            GenRectangle1(row1, column1, row2, column2);
        }

        internal static HRegion Of(IEnumerable<RegionData> regions) => new HRegion(regions.Cast<object>());

        internal List<RegionData> List => Regions().ToList();

        public HTuple Area => HTuple.FromI(Regions().Select(r => (int)r.Area));

        public HTuple Row => HTuple.FromD(Regions().Select(r => r.Centroid().Row));

        public HTuple Column => HTuple.FromD(Regions().Select(r => r.Centroid().Col));

        public HTuple AreaCenter(out HTuple row, out HTuple column)
        {
            row = Row;
            column = Column;
            return Area;
        }

        public int AreaCenter(out double row, out double column)
        {
            var r = Region;
            (row, column) = r.Centroid();
            return (int)r.Area;
        }

        public HRegion Clone() => new HRegion(Items);

        public HRegion ClosingCircle(double radius) => Of(Regions().Select(r => RegionOps.Closing(r, RegionOps.Disc(radius))));

        public HRegion OpeningCircle(double radius) => Of(Regions().Select(r => RegionOps.Opening(r, RegionOps.Disc(radius))));

        public HRegion ErosionCircle(double radius) => Of(Regions().Select(r => RegionOps.Erode(r, RegionOps.Disc(radius))));

        public HRegion DilationCircle(double radius) => Of(Regions().Select(r => RegionOps.Dilate(r, RegionOps.Disc(radius))));

        public HRegion ConcatObj(HRegion objects2) => new HRegion(Items.Concat(objects2.Items));

        public HRegion Connection() => Of(Regions().SelectMany(r => RegionOps.Components(r)));

        public HRegion Difference(HRegion sub)
        {
            var s = RegionOps.UnionAll(sub.Regions());
            return Of(Regions().Select(r => r.Difference(s)));
        }

        public HRegion Intersection(HRegion region2)
        {
            var s = RegionOps.UnionAll(region2.Regions());
            return Of(Regions().Select(r => r.Intersect(s)));
        }

        public HRegion Union1() => Of(new[] { RegionOps.UnionAll(Regions()) });

        public HRegion Union2(HRegion region2)
        {
            var s = RegionOps.UnionAll(region2.Regions());
            return Of(Regions().Select(r => r.Union(s)));
        }

        public void DistancePr(HTuple row, HTuple column, out HTuple distanceMin, out HTuple distanceMax)
        {
            var rs = row.ToDArr();
            var cs = column.ToDArr();
            var mins = new List<double>();
            var maxs = new List<double>();
            foreach (var reg in Regions())
            {
                for (int i = 0; i < rs.Length; i++)
                {
                    var (mn, mx) = RegionOps.PointDistance(reg, rs[i], cs[i]);
                    mins.Add(mn);
                    maxs.Add(mx);
                }
            }
            distanceMin = HTuple.FromD(mins);
            distanceMax = HTuple.FromD(maxs);
        }

        public void DistancePr(double row, double column, out double distanceMin, out double distanceMax)
        {
            (distanceMin, distanceMax) = RegionOps.PointDistance(Region, row, column);
        }

        public HTuple DistanceRrMin(HRegion regions2, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            var a = Regions().ToList();
            var b = regions2.Regions().ToList();
            var d = new List<double>();
            var r1 = new List<int>();
            var c1 = new List<int>();
            var r2 = new List<int>();
            var c2 = new List<int>();
            for (int i = 0; i < Math.Min(a.Count, b.Count); i++)
            {
                var m = RegionOps.MinDistance(a[i], b[i]);
                d.Add(m.Dist);
                r1.Add(m.R1);
                c1.Add(m.C1);
                r2.Add(m.R2);
                c2.Add(m.C2);
            }
            row1 = HTuple.FromI(r1);
            column1 = HTuple.FromI(c1);
            row2 = HTuple.FromI(r2);
            column2 = HTuple.FromI(c2);
            return HTuple.FromD(d);
        }

        public HRegion FillUp() => Of(Regions().Select(RegionOps.FillUp));

        public void GenCircle(double row, double column, double radius)
        {
            Items = new List<object> { RegionOps.Circle(row, column, radius) };
        }

        public void GenCircle(HTuple row, HTuple column, HTuple radius)
        {
            var rs = row.ToDArr();
            var cs = column.ToDArr();
            var ra = radius.ToDArr();
            int n = Math.Max(rs.Length, Math.Max(cs.Length, ra.Length));
            var list = new List<object>();
            for (int i = 0; i < n; i++)
                list.Add(RegionOps.Circle(RegionOps.At(rs, i), RegionOps.At(cs, i), RegionOps.At(ra, i)));
            Items = list;
        }

        public void GenEmptyRegion()
        {
            Items = new List<object> { RegionData.Empty };
        }

        public void GenRectangle1(double row1, double column1, double row2, double column2)
        {
            Items = new List<object> { RegionOps.Rect1(row1, column1, row2, column2) };
        }

        public void GenRectangle2(double row, double column, double phi, double length1, double length2)
        {
            Items = new List<object> { RegionOps.Rect2(row, column, phi, length1, length2) };
        }

        public void GenRegionLine(HTuple beginRow, HTuple beginCol, HTuple endRow, HTuple endCol)
        {
            var br = beginRow.ToDArr();
            var bc = beginCol.ToDArr();
            var er = endRow.ToDArr();
            var ec = endCol.ToDArr();
            var list = new List<object>();
            for (int i = 0; i < br.Length; i++)
                list.Add(RegionOps.Line(br[i], bc[i], RegionOps.At(er, i), RegionOps.At(ec, i)));
            Items = list;
        }

        public void GenRegionPolygon(HTuple rows, HTuple columns)
        {
            Items = new List<object> { RegionOps.PolygonOutline(rows.ToDArr(), columns.ToDArr()) };
        }

        public void GetRegionPoints(out HTuple rows, out HTuple columns)
        {
            var pts = Region.Pixels().ToList();
            rows = HTuple.FromI(pts.Select(p => p.Row));
            columns = HTuple.FromI(pts.Select(p => p.Col));
        }

        public HTuple Intensity(HImage image, out HTuple deviation)
        {
            var img = image.Image;
            var means = new List<double>();
            var devs = new List<double>();
            foreach (var r in Regions())
            {
                var (m, d) = RegionOps.Intensity(r, img);
                means.Add(m);
                devs.Add(d);
            }
            deviation = HTuple.FromD(devs);
            return HTuple.FromD(means);
        }

        public double Intensity(HImage image, out double deviation)
        {
            var (m, d) = RegionOps.Intensity(Region, image.Image);
            deviation = d;
            return m;
        }

        /// <summary>
        /// Unlike HALCON's read_region, which loads its own serialized region files, this stub
        /// reads a text file: each non-blank line is "row firstColumn lastColumn" for one run, and
        /// a line "---" closes the current region and starts the next. The runs after the last
        /// "---" always form one more region, so a file ending in "---" gives a final empty region.
        /// A line without exactly three fields throws, and a field that is not an integer throws
        /// from int.Parse.
        /// </summary>
        public void ReadRegion(string fileName)
        {
            var list = new List<object>();
            var runs = new List<Run>();
            foreach (var raw in System.IO.File.ReadAllLines(fileName))
            {
                var line = raw.Trim();
                if (line.Length == 0) continue;
                if (line == "---")
                {
                    list.Add(new RegionData(runs));
                    runs = new List<Run>();
                    continue;
                }
                var p = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (p.Length != 3) throw new HOperatorException("bad region file " + fileName);
                runs.Add(new Run(int.Parse(p[0]), int.Parse(p[1]), int.Parse(p[2])));
            }
            list.Add(new RegionData(runs));
            Items = list;
        }

        public HTuple RegionFeatures(HTuple features)
        {
            if (Items.Count == 0) return new HTuple();
            var r = Region;
            var names = Enumerable.Range(0, features.Length).Select(i => features[i].S);
            return HTuple.FromO(names.Select(n => RegionOps.Feature(r, n)));
        }

        public double RegionFeatures(string features) => Convert.ToDouble(RegionOps.Feature(Region, features));

        public HRegion SelectObj(int index)
        {
            if (index < 1 || index > Items.Count) throw new HOperatorException("SelectObj: index out of range");
            return new HRegion(new[] { Items[index - 1] });
        }

        public HRegion SelectObj(HTuple index) => new HRegion(index.ToIArr().Select(i => SelectObj(i).Items[0]));

        public HRegion SelectShape(string features, string operation, double min, double max)
        {
            return Of(Regions().Where(r =>
            {
                double v = Convert.ToDouble(RegionOps.Feature(r, features));
                return v >= min && v <= max;
            }));
        }

        public HRegion SelectShapeStd(string shape, double percent)
        {
            // Only "max_area" is implemented, and the largest-area region is kept, the first of
            // equal areas winning; HALCON's select_shape_std also accepts "rectangle1" and
            // "rectangle2", where percent sets the required similarity, but those throw here.
            if (shape != "max_area") throw new HOperatorException("SelectShapeStd: unsupported shape " + shape);
            var list = Regions().ToList();
            if (list.Count == 0) return new HRegion();
            var best = list[0];
            foreach (var r in list)
                if (r.Area > best.Area) best = r;
            return Of(new[] { best });
        }

        public HRegion ShapeTrans(string type)
        {
            // Only "convex" and "rectangle1" are implemented; HALCON's shape_trans also accepts
            // other types such as "outer_circle", "inner_circle", "ellipse" and "rectangle2",
            // which throw here.
            return type switch
            {
                "convex" => Of(Regions().Select(RegionOps.ConvexRegion)),
                "rectangle1" => Of(Regions().Select(r =>
                {
                    if (r.IsEmpty) return r;
                    var (r0, c0, r1, c1) = r.BBox();
                    return RegionData.Rectangle(r0, c0, r1, c1);
                })),
                _ => throw new HOperatorException("ShapeTrans: unsupported type " + type),
            };
        }

        public HRegion Skeleton() => Of(Regions().Select(RegionOps.Skeleton));

        public void SmallestCircle(out HTuple row, out HTuple column, out HTuple radius)
        {
            var cs = Regions().Select(RegionOps.SmallestCircle).ToList();
            row = HTuple.FromD(cs.Select(c => c.Row));
            column = HTuple.FromD(cs.Select(c => c.Col));
            radius = HTuple.FromD(cs.Select(c => c.Radius));
        }

        public void SmallestRectangle1(out int row1, out int column1, out int row2, out int column2)
        {
            (row1, column1, row2, column2) = Region.BBox();
            if (Region.IsEmpty) { row1 = column1 = row2 = column2 = 0; }
        }

        public void SmallestRectangle2(out double row, out double column, out double phi, out double length1, out double length2)
        {
            (row, column, phi, length1, length2) = RegionOps.SmallestRect2(Region);
        }

        public void SmallestRectangle2(out HTuple row, out HTuple column, out HTuple phi, out HTuple length1, out HTuple length2)
        {
            var rs = Regions().Select(RegionOps.SmallestRect2).ToList();
            row = HTuple.FromD(rs.Select(r => r.Row));
            column = HTuple.FromD(rs.Select(r => r.Col));
            phi = HTuple.FromD(rs.Select(r => r.Phi));
            length1 = HTuple.FromD(rs.Select(r => r.Len1));
            length2 = HTuple.FromD(rs.Select(r => r.Len2));
        }

        public HRegion SortRegion(string sortMode, string order, string rowOrCol)
        {
            // Only the "first_point" mode is implemented; HALCON's sort_region also accepts modes
            // such as "character", "last_point", "upper_left" and "lower_right", which throw here.
            if (sortMode != "first_point") throw new HOperatorException("SortRegion: unsupported mode " + sortMode);
            var list = Regions().ToList();
            var keyed = list.Select((r, i) => (R: r, I: i,
                Row: r.IsEmpty ? int.MaxValue : r.Runs[0].Row,
                Col: r.IsEmpty ? int.MaxValue : r.Runs[0].C0));
            var sorted = rowOrCol == "column"
                ? keyed.OrderBy(k => k.Col).ThenBy(k => k.Row).ThenBy(k => k.I)
                : keyed.OrderBy(k => k.Row).ThenBy(k => k.Col).ThenBy(k => k.I);
            var res = sorted.Select(k => k.R).ToList();
            if (order == "false") res.Reverse();
            return Of(res);
        }

        /// <summary>
        /// The interpolate argument is ignored here; HALCON uses it to choose the interpolation
        /// mode of the transform.
        /// </summary>
        public HRegion AffineTransRegion(HHomMat2D homMat2D, string interpolate)
            => Of(Regions().Select(r => HHomMat2D.TransRegion(r, homMat2D)));
    }
}


namespace HalconDotNet
{
    /// <summary>The region algorithms behind HRegion and the region operators of HOperatorSet.</summary>
    internal static class RegionOps
    {
        private const double Eps = 1e-9;

        public static double At(double[] a, int i) => a.Length == 1 ? a[0] : a[i];

        private static int RoundHalf(double v) => (int)Math.Floor(v + 0.5);

        public static RegionData UnionAll(IEnumerable<RegionData> rs) => new RegionData(rs.SelectMany(r => r.Runs));

        // ---- structuring elements and morphology ----

        /// <summary>The disc of the pixel offsets with dr^2 + dc^2 &lt;= radius^2.</summary>
        public static RegionData Disc(double radius)
        {
            int n = (int)Math.Floor(Math.Max(radius, 0));
            var runs = new List<Run>();
            double r2 = radius * radius + Eps;
            for (int dr = -n; dr <= n; dr++)
            {
                int w = (int)Math.Floor(Math.Sqrt(Math.Max(0, r2 - dr * dr)));
                runs.Add(new Run(dr, -w, w));
            }
            return new RegionData(runs);
        }

        /// <summary>The rectangle of width x height offsets, centred as HALCON centres even masks.</summary>
        public static RegionData RectSe(int width, int height)
        {
            width = Math.Max(width, 1);
            height = Math.Max(height, 1);
            int c0 = -(width - 1) / 2, r0 = -(height - 1) / 2;
            return RegionData.Rectangle(r0, c0, r0 + height - 1, c0 + width - 1);
        }

        /// <summary>Minkowski addition: every run of r shifted by every run of se.</summary>
        public static RegionData Dilate(RegionData r, RegionData se)
        {
            var runs = new List<Run>(r.Runs.Length * se.Runs.Length);
            foreach (var s in se.Runs)
                foreach (var a in r.Runs)
                    runs.Add(new Run(a.Row + s.Row, a.C0 + s.C0, a.C1 + s.C1));
            return new RegionData(runs);
        }

        /// <summary>Minkowski subtraction: the pixels p with p + se inside r.</summary>
        public static RegionData Erode(RegionData r, RegionData se)
        {
            if (r.IsEmpty || se.IsEmpty) return RegionData.Empty;
            RegionData res = null;
            foreach (var s in se.Runs)
            {
                int len = s.C1 - s.C0;
                var part = new List<Run>();
                foreach (var a in r.Runs)
                    if (a.C1 - a.C0 >= len) part.Add(new Run(a.Row - s.Row, a.C0 - s.C0, a.C1 - s.C1));
                var pr = new RegionData(part);
                res = res == null ? pr : res.Intersect(pr);
                if (res.IsEmpty) break;
            }
            return res;
        }

        public static RegionData Opening(RegionData r, RegionData se) => Dilate(Erode(r, se), se);

        public static RegionData Closing(RegionData r, RegionData se) => Erode(Dilate(r, se), se);

        // ---- components, holes ----

        /// <summary>The 8-connected (or 4-connected) components, in the order of their first pixel.</summary>
        public static List<RegionData> Components(RegionData r, bool eight = true)
        {
            int m = eight ? 1 : 0;
            var runs = r.Runs;
            int n = runs.Length;
            var parent = new int[n];
            for (int i = 0; i < n; i++) parent[i] = i;
            int Find(int x)
            {
                while (parent[x] != x) { parent[x] = parent[parent[x]]; x = parent[x]; }
                return x;
            }
            // runs are sorted by row, then column: compare each row with the row above
            int prevStart = 0, prevEnd = 0, i0 = 0;
            while (i0 < n)
            {
                int row = runs[i0].Row, i1 = i0;
                while (i1 < n && runs[i1].Row == row) i1++;
                if (prevEnd > prevStart && runs[prevStart].Row == row - 1)
                {
                    int j = prevStart;
                    for (int i = i0; i < i1; i++)
                    {
                        while (j < prevEnd && runs[j].C1 < runs[i].C0 - m) j++;
                        for (int k = j; k < prevEnd && runs[k].C0 <= runs[i].C1 + m; k++)
                        {
                            int a = Find(i), b = Find(k);
                            if (a != b) parent[Math.Max(a, b)] = Math.Min(a, b);
                        }
                    }
                }
                prevStart = i0; prevEnd = i1; i0 = i1;
            }
            var groups = new Dictionary<int, List<Run>>();
            var order = new List<int>();
            for (int i = 0; i < n; i++)
            {
                int root = Find(i);
                if (!groups.TryGetValue(root, out var l)) { groups[root] = l = new List<Run>(); order.Add(root); }
                l.Add(runs[i]);
            }
            return order.Select(k => new RegionData(groups[k])).ToList();
        }

        /// <summary>Mask of the region with a one-pixel margin, and the background cells not 4-connected to the outside.</summary>
        private static bool[,] HoleMask(RegionData r, out int row0, out int col0)
        {
            var m = r.ToMask(out row0, out col0, 1);
            int h = m.GetLength(0), w = m.GetLength(1);
            var outside = new bool[h, w];
            var stack = new Stack<(int, int)>();
            stack.Push((0, 0));
            outside[0, 0] = true;
            while (stack.Count > 0)
            {
                var (y, x) = stack.Pop();
                void Visit(int yy, int xx)
                {
                    if (yy < 0 || xx < 0 || yy >= h || xx >= w || outside[yy, xx] || m[yy, xx]) return;
                    outside[yy, xx] = true;
                    stack.Push((yy, xx));
                }
                Visit(y - 1, x); Visit(y + 1, x); Visit(y, x - 1); Visit(y, x + 1);
            }
            var holes = new bool[h, w];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    holes[y, x] = !m[y, x] && !outside[y, x];
            return holes;
        }

        public static RegionData Holes(RegionData r)
        {
            if (r.IsEmpty) return RegionData.Empty;
            var holes = HoleMask(r, out int row0, out int col0);
            return RegionData.FromMask(holes, row0, col0);
        }

        public static RegionData FillUp(RegionData r) => r.Union(Holes(r));

        // ---- generators ----

        public static RegionData Circle(double row, double col, double radius)
        {
            if (radius < 0) return RegionData.Empty;
            double r2 = radius * radius + Eps;
            int r0 = (int)Math.Ceiling(row - radius - Eps), r1 = (int)Math.Floor(row + radius + Eps);
            var runs = new List<Run>();
            for (int r = r0; r <= r1; r++)
            {
                double d = r2 - (r - row) * (r - row);
                if (d < 0) continue;
                double w = Math.Sqrt(d);
                int c0 = (int)Math.Ceiling(col - w), c1 = (int)Math.Floor(col + w);
                if (c0 <= c1) runs.Add(new Run(r, c0, c1));
            }
            return new RegionData(runs);
        }

        public static RegionData Rect1(double r0, double c0, double r1, double c1)
        {
            int a = RoundHalf(r0), b = RoundHalf(c0), c = RoundHalf(r1), d = RoundHalf(c1);
            if (a > c || b > d) return RegionData.Empty;
            return RegionData.Rectangle(a, b, c, d);
        }

        /// <summary>Rotated rectangle: centre, phi (counter-clockwise, rows down) and half lengths.</summary>
        public static RegionData Rect2(double row, double col, double phi, double len1, double len2)
        {
            double cs = Math.Cos(phi), sn = Math.Sin(phi);
            // corners in (row, col): axis 1 is (-sin, cos), axis 2 is (cos, sin)
            var corners = new List<(double R, double C)>();
            foreach (var s1 in new[] { -1, 1 })
                foreach (var s2 in new[] { -1, 1 })
                    corners.Add((row - s1 * len1 * sn + s2 * len2 * cs, col + s1 * len1 * cs + s2 * len2 * sn));
            int r0 = (int)Math.Ceiling(corners.Min(p => p.R) - 1e-6), r1 = (int)Math.Floor(corners.Max(p => p.R) + 1e-6);
            int c0 = (int)Math.Ceiling(corners.Min(p => p.C) - 1e-6), c1 = (int)Math.Floor(corners.Max(p => p.C) + 1e-6);
            return RegionData.FromPredicate(r0, c0, r1, c1, (r, c) =>
            {
                double dr = r - row, dc = c - col;
                double u = dc * cs - dr * sn, v = dc * sn + dr * cs;
                return Math.Abs(u) <= len1 + 1e-6 && Math.Abs(v) <= len2 + 1e-6;
            });
        }

        /// <summary>The Bresenham pixels between the rounded end points.</summary>
        public static List<(int Row, int Col)> LinePixels(double r0, double c0, double r1, double c1)
        {
            int y0 = RoundHalf(r0), x0 = RoundHalf(c0), y1 = RoundHalf(r1), x1 = RoundHalf(c1);
            var pts = new List<(int, int)>();
            int dx = Math.Abs(x1 - x0), dy = -Math.Abs(y1 - y0);
            int sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1;
            int err = dx + dy;
            while (true)
            {
                pts.Add((y0, x0));
                if (x0 == x1 && y0 == y1) break;
                int e2 = 2 * err;
                if (e2 >= dy) { err += dy; x0 += sx; }
                if (e2 <= dx) { err += dx; y0 += sy; }
            }
            return pts;
        }

        public static RegionData Line(double r0, double c0, double r1, double c1) => RegionData.FromPoints(LinePixels(r0, c0, r1, c1));

        public static RegionData PolygonOutline(double[] rows, double[] cols)
        {
            int n = Math.Min(rows.Length, cols.Length);
            var pts = new List<(int, int)>();
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                pts.AddRange(LinePixels(rows[i], cols[i], rows[j], cols[j]));
            }
            return RegionData.FromPoints(pts);
        }

        // ---- measurements ----

        public static (double Mean, double Dev) Intensity(RegionData r, ImageData img)
        {
            var reg = r.Intersect(img.ClippedDomain());
            var plane = img.Channels[0];
            double n = 0, s = 0, s2 = 0;
            foreach (var run in reg.Runs)
            {
                int o = run.Row * img.Width;
                for (int c = run.C0; c <= run.C1; c++)
                {
                    double g = plane[o + c];
                    s += g; s2 += g * g; n++;
                }
            }
            if (n == 0) return (0, 0);
            double mean = s / n;
            return (mean, Math.Sqrt(Math.Max(0, s2 / n - mean * mean)));
        }

        /// <summary>Min and max distance from a point to the pixels of a region.</summary>
        public static (double Min, double Max) PointDistance(RegionData r, double row, double col)
        {
            if (r.IsEmpty) return (0, 0);
            double mn = double.MaxValue, mx = 0;
            foreach (var run in r.Runs)
            {
                double dr = run.Row - row;
                double dc = col < run.C0 ? run.C0 - col : col > run.C1 ? col - run.C1 : 0;
                mn = Math.Min(mn, dr * dr + dc * dc);
                double far = Math.Max(Math.Abs(run.C0 - col), Math.Abs(run.C1 - col));
                mx = Math.Max(mx, dr * dr + far * far);
            }
            return (Math.Sqrt(mn), Math.Sqrt(mx));
        }

        /// <summary>Minimum distance between the pixel centres of two regions, with a closest pair.</summary>
        public static (double Dist, int R1, int C1, int R2, int C2) MinDistance(RegionData a, RegionData b)
        {
            if (a.IsEmpty || b.IsEmpty) return (0, 0, 0, 0, 0);
            long best = long.MaxValue;
            (int, int, int, int) pair = (0, 0, 0, 0);
            var br = b.Runs;
            foreach (var ra in a.Runs)
            {
                // first run of b whose row can still beat the best distance
                double lim = best == long.MaxValue ? double.MaxValue : Math.Sqrt(best);
                int lo = 0, hi = br.Length;
                double minRow = ra.Row - lim;
                while (lo < hi)
                {
                    int mid = (lo + hi) / 2;
                    if (br[mid].Row < minRow) lo = mid + 1; else hi = mid;
                }
                for (int k = lo; k < br.Length; k++)
                {
                    var rb = br[k];
                    long dr = rb.Row - ra.Row;
                    if (dr * dr > best && rb.Row > ra.Row) break;
                    long gap;
                    int ca, cb;
                    if (rb.C0 > ra.C1) { gap = rb.C0 - ra.C1; ca = ra.C1; cb = rb.C0; }
                    else if (ra.C0 > rb.C1) { gap = ra.C0 - rb.C1; ca = ra.C0; cb = rb.C1; }
                    else { gap = 0; ca = cb = Math.Max(ra.C0, rb.C0); }
                    long d = dr * dr + gap * gap;
                    if (d < best)
                    {
                        best = d;
                        pair = (ra.Row, ca, rb.Row, cb);
                        if (d == 0) return (0, pair.Item1, pair.Item2, pair.Item3, pair.Item4);
                    }
                }
            }
            return (Math.Sqrt(best), pair.Item1, pair.Item2, pair.Item3, pair.Item4);
        }

        // ---- convex hull and the shapes built on it ----

        /// <summary>Convex hull (counter-clockwise in (col, row) order, no collinear points) of the pixel centres.</summary>
        public static List<(double R, double C)> Hull(RegionData r)
        {
            var pts = new List<(double R, double C)>();
            foreach (var run in r.Runs)
            {
                pts.Add((run.Row, run.C0));
                if (run.C1 != run.C0) pts.Add((run.Row, run.C1));
            }
            pts = pts.Distinct().OrderBy(p => p.C).ThenBy(p => p.R).ToList();
            if (pts.Count < 3) return pts;
            double Cross((double R, double C) o, (double R, double C) a, (double R, double C) b)
                => (a.C - o.C) * (b.R - o.R) - (a.R - o.R) * (b.C - o.C);
            var hull = new List<(double R, double C)>();
            foreach (var p in pts)
            {
                while (hull.Count >= 2 && Cross(hull[^2], hull[^1], p) <= 0) hull.RemoveAt(hull.Count - 1);
                hull.Add(p);
            }
            int lower = hull.Count + 1;
            for (int i = pts.Count - 2; i >= 0; i--)
            {
                var p = pts[i];
                while (hull.Count >= lower && Cross(hull[^2], hull[^1], p) <= 0) hull.RemoveAt(hull.Count - 1);
                hull.Add(p);
            }
            hull.RemoveAt(hull.Count - 1);
            return hull;
        }

        /// <summary>The pixels whose centres lie in the convex hull of the region's pixel centres.</summary>
        public static RegionData ConvexRegion(RegionData r)
        {
            if (r.IsEmpty) return r;
            var h = Hull(r);
            var (r0, _, r1, _) = r.BBox();
            var runs = new List<Run>();
            for (int row = r0; row <= r1; row++)
            {
                double lo = double.MaxValue, hi = double.MinValue;
                for (int i = 0; i < h.Count; i++)
                {
                    var p = h[i];
                    var q = h[(i + 1) % h.Count];
                    if (Math.Abs(p.R - row) < Eps) { lo = Math.Min(lo, p.C); hi = Math.Max(hi, p.C); }
                    if ((p.R < row && q.R > row) || (p.R > row && q.R < row))
                    {
                        double c = p.C + (q.C - p.C) * (row - p.R) / (q.R - p.R);
                        lo = Math.Min(lo, c); hi = Math.Max(hi, c);
                    }
                }
                if (lo > hi) continue;
                int c0 = (int)Math.Ceiling(lo - 1e-7), c1 = (int)Math.Floor(hi + 1e-7);
                if (c0 <= c1) runs.Add(new Run(row, c0, c1));
            }
            return new RegionData(runs).Union(r);
        }

        /// <summary>Minimum-area rotated rectangle of the pixel centres (rotating calipers), half lengths + 0.5.</summary>
        public static (double Row, double Col, double Phi, double Len1, double Len2) SmallestRect2(RegionData r)
        {
            if (r.IsEmpty) return (0, 0, 0, 0, 0);
            var h = Hull(r);
            if (h.Count == 1) return (h[0].R, h[0].C, 0, 0.5, 0.5);
            double bestArea = double.MaxValue;
            (double Row, double Col, double Phi, double Len1, double Len2) best = default;
            // axis-parallel first, so ties keep phi = 0
            var dirs = new List<(double R, double C)> { (0, 1) };
            for (int i = 0; i < h.Count; i++)
            {
                var p = h[i];
                var q = h[(i + 1) % h.Count];
                double dr = q.R - p.R, dc = q.C - p.C, len = Math.Sqrt(dr * dr + dc * dc);
                if (len > 0) dirs.Add((dr / len, dc / len));
            }
            foreach (var (ur, uc) in dirs)
            {
                // u along the direction, v across it
                double umin = double.MaxValue, umax = double.MinValue, vmin = double.MaxValue, vmax = double.MinValue;
                foreach (var p in h)
                {
                    double u = p.R * ur + p.C * uc, v = -p.R * uc + p.C * ur;
                    umin = Math.Min(umin, u); umax = Math.Max(umax, u);
                    vmin = Math.Min(vmin, v); vmax = Math.Max(vmax, v);
                }
                double area = (umax - umin + 1) * (vmax - vmin + 1);
                if (area < bestArea - 1e-9)
                {
                    bestArea = area;
                    double um = (umin + umax) / 2, vm = (vmin + vmax) / 2;
                    double row = um * ur - vm * uc, col = um * uc + vm * ur;
                    double l1 = (umax - umin) / 2 + 0.5, l2 = (vmax - vmin) / 2 + 0.5;
                    // direction of axis 1 in (row, col)
                    double ar = ur, ac = uc;
                    if (l2 > l1 + 1e-9)
                    {
                        (l1, l2) = (l2, l1);
                        (ar, ac) = (-uc, ur);
                    }
                    double phi = Math.Atan2(-ar, ac);
                    if (phi > Math.PI / 2 + 1e-12) phi -= Math.PI;
                    if (phi <= -Math.PI / 2 + 1e-12) phi += Math.PI;
                    best = (row, col, phi + 0.0, l1, l2);
                }
            }
            return best;
        }

        /// <summary>Minimum enclosing circle of the pixel centres (Welzl over the hull points).</summary>
        public static (double Row, double Col, double Radius) SmallestCircle(RegionData r)
        {
            if (r.IsEmpty) return (0, 0, 0);
            var p = Hull(r);
            var rnd = new Random(1);
            for (int i = p.Count - 1; i > 0; i--)
            {
                int j = rnd.Next(i + 1);
                (p[i], p[j]) = (p[j], p[i]);
            }
            (double R, double C, double Rad) c = (p[0].R, p[0].C, 0);
            bool In((double R, double C, double Rad) cc, (double R, double C) q)
                => Math.Sqrt((q.R - cc.R) * (q.R - cc.R) + (q.C - cc.C) * (q.C - cc.C)) <= cc.Rad + 1e-7;
            (double, double, double) Two((double R, double C) a, (double R, double C) b)
                => ((a.R + b.R) / 2, (a.C + b.C) / 2, Math.Sqrt((a.R - b.R) * (a.R - b.R) + (a.C - b.C) * (a.C - b.C)) / 2);
            (double, double, double) Three((double R, double C) a, (double R, double C) b, (double R, double C) q)
            {
                double bx = b.C - a.C, by = b.R - a.R, cx = q.C - a.C, cy = q.R - a.R;
                double d = 2 * (bx * cy - by * cx);
                if (Math.Abs(d) < 1e-12)
                {
                    var t1 = Two(a, b); var t2 = Two(a, q); var t3 = Two(b, q);
                    return new[] { t1, t2, t3 }.OrderByDescending(t => t.Item3).First();
                }
                double ux = (cy * (bx * bx + by * by) - by * (cx * cx + cy * cy)) / d;
                double uy = (bx * (cx * cx + cy * cy) - cx * (bx * bx + by * by)) / d;
                return (a.R + uy, a.C + ux, Math.Sqrt(ux * ux + uy * uy));
            }
            for (int i = 1; i < p.Count; i++)
            {
                if (In(c, p[i])) continue;
                c = (p[i].R, p[i].C, 0);
                for (int j = 0; j < i; j++)
                {
                    if (In(c, p[j])) continue;
                    c = Two(p[i], p[j]);
                    for (int k = 0; k < j; k++)
                        if (!In(c, p[k])) c = Three(p[i], p[j], p[k]);
                }
            }
            return (c.R, c.C, c.Rad);
        }

        // ---- skeleton ----

        /// <summary>One-pixel-wide skeleton by Zhang-Suen thinning.</summary>
        public static RegionData Skeleton(RegionData r)
        {
            if (r.IsEmpty) return r;
            var m = r.ToMask(out int row0, out int col0, 1);
            int h = m.GetLength(0), w = m.GetLength(1);
            var on = new List<(int Y, int X)>();
            foreach (var run in r.Runs)
                for (int c = run.C0; c <= run.C1; c++) on.Add((run.Row - row0, c - col0));
            var del = new List<(int, int)>();
            bool changed = true;
            while (changed)
            {
                changed = false;
                for (int step = 0; step < 2; step++)
                {
                    del.Clear();
                    foreach (var (y, x) in on)
                    {
                        bool p2 = m[y - 1, x], p3 = m[y - 1, x + 1], p4 = m[y, x + 1], p5 = m[y + 1, x + 1];
                        bool p6 = m[y + 1, x], p7 = m[y + 1, x - 1], p8 = m[y, x - 1], p9 = m[y - 1, x - 1];
                        int b = (p2 ? 1 : 0) + (p3 ? 1 : 0) + (p4 ? 1 : 0) + (p5 ? 1 : 0) + (p6 ? 1 : 0) + (p7 ? 1 : 0) + (p8 ? 1 : 0) + (p9 ? 1 : 0);
                        if (b < 2 || b > 6) continue;
                        int a = (!p2 && p3 ? 1 : 0) + (!p3 && p4 ? 1 : 0) + (!p4 && p5 ? 1 : 0) + (!p5 && p6 ? 1 : 0)
                              + (!p6 && p7 ? 1 : 0) + (!p7 && p8 ? 1 : 0) + (!p8 && p9 ? 1 : 0) + (!p9 && p2 ? 1 : 0);
                        if (a != 1) continue;
                        if (step == 0 ? (p2 && p4 && p6) || (p4 && p6 && p8) : (p2 && p4 && p8) || (p2 && p6 && p8)) continue;
                        del.Add((y, x));
                    }
                    if (del.Count == 0) continue;
                    changed = true;
                    foreach (var (y, x) in del) m[y, x] = false;
                    on.RemoveAll(p => !m[p.Y, p.X]);
                }
            }
            var skel = RegionData.FromPoints(on.Select(p => (p.Y + row0, p.X + col0)));
            // Zhang-Suen removes a 2x2 block entirely: keep one pixel of every component it erased
            var lost = Components(r).Where(c => c.Intersect(skel).IsEmpty).Select(c => new Run(c.Runs[0].Row, c.Runs[0].C0, c.Runs[0].C0));
            return skel.Union(new RegionData(lost));
        }

        // ---- contour and shape features ----

        private static readonly int[] DR = { 0, 1, 1, 1, 0, -1, -1, -1 };
        private static readonly int[] DC = { 1, 1, 0, -1, -1, -1, 0, 1 };

        /// <summary>Length of the outer 8-connected border of a component, through the pixel centres.</summary>
        private static double ContourLength(RegionData comp)
        {
            var m = comp.ToMask(out int row0, out int col0, 1);
            int sy = comp.Runs[0].Row - row0, sx = comp.Runs[0].C0 - col0;
            // Moore tracing, clockwise in image coordinates; the start pixel's west neighbour is background
            int y = sy, x = sx, back = 4;
            double len = 0;
            int firstDir = -1;
            for (int guard = 0; guard < 4 * m.Length + 8; guard++)
            {
                int dir = -1;
                for (int k = 1; k <= 8; k++)
                {
                    int d = (back + k) % 8;
                    if (m[y + DR[d], x + DC[d]]) { dir = d; break; }
                }
                if (dir < 0) return 0;
                if (y == sy && x == sx)
                {
                    if (firstDir < 0) firstDir = dir;
                    else if (dir == firstDir) break;
                }
                y += DR[dir]; x += DC[dir];
                len += (dir & 1) == 1 ? Math.Sqrt(2) : 1;
                back = (dir + 4) % 8;
            }
            return len;
        }

        /// <summary>Region pixels with a 4-neighbour outside the region.</summary>
        private static List<(int Row, int Col)> BorderPixels(RegionData r)
        {
            var cross = new RegionData(new[] { new Run(-1, 0, 0), new Run(0, -1, 1), new Run(1, 0, 0) });
            return r.Difference(Erode(r, cross)).Pixels().ToList();
        }

        /// <summary>One region feature of HALCON's region_features, as int for counts and areas, else double.</summary>
        public static object Feature(RegionData r, string name)
        {
            long area = r.Area;
            if (name == "area") return (int)area;
            if (name == "holes_num") return r.IsEmpty ? 0 : Components(Holes(r), false).Count;
            if (name == "area_holes") return (int)Holes(r).Area;
            if (area == 0) return 0.0;
            var (r0, c0, r1, c1) = r.BBox();
            var (cr, cc) = r.Centroid();
            switch (name)
            {
                case "width": return (double)(c1 - c0 + 1);
                case "height": return (double)(r1 - r0 + 1);
                case "circularity":
                {
                    double max = 0;
                    foreach (var p in BorderPixels(r)) max = Math.Max(max, (p.Row - cr) * (p.Row - cr) + (p.Col - cc) * (p.Col - cc));
                    return max == 0 ? 1.0 : Math.Min(1.0, area / (max * Math.PI));
                }
                case "roundness":
                case "dist_deviation":
                {
                    var d = BorderPixels(FillUp(r)).Select(p => Math.Sqrt((p.Row - cr) * (p.Row - cr) + (p.Col - cc) * (p.Col - cc))).ToList();
                    double mean = d.Average();
                    double dev = Math.Sqrt(d.Sum(v => (v - mean) * (v - mean)) / d.Count);
                    if (name == "dist_deviation") return dev;
                    return mean == 0 ? 1.0 : 1 - dev / mean;
                }
                case "compactness":
                {
                    if (area == 1) return 1.0;
                    double len = Components(r).Sum(ContourLength);
                    return Math.Max(1.0, len * len / (4 * Math.PI * area));
                }
                case "convexity": return (double)area / ConvexRegion(r).Area;
                case "rectangularity":
                {
                    var s = SmallestRect2(r);
                    return Math.Min(1.0, area / (4 * s.Len1 * s.Len2));
                }
                case "rect2_len1": return SmallestRect2(r).Len1;
                case "rect2_len2": return SmallestRect2(r).Len2;
                case "rect2_phi": return SmallestRect2(r).Phi;
                default: throw new HOperatorException("RegionFeatures: unsupported feature " + name);
            }
        }
    }
}
