// Stand-in for the HALCON .NET library (HalconDotNet), written from the project's callers in plain C#.
// This file holds the stand-in's own data: regions as pixel runs, byte images with a domain,
// contours as point lists, and HObject as a tuple of any of them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    /// <summary>One run of a region: the pixels (Row, C0..C1), both ends inclusive.</summary>
    internal readonly record struct Run(int Row, int C0, int C1);

    /// <summary>A region: sorted, disjoint, non-touching runs.</summary>
    internal sealed class RegionData
    {
        public readonly Run[] Runs;
        public static readonly RegionData Empty = new RegionData(Array.Empty<Run>(), true);

        private RegionData(Run[] runs, bool normalized) { Runs = runs; }

        public RegionData(IEnumerable<Run> runs) { Runs = Normalize(runs); }

        private static Run[] Normalize(IEnumerable<Run> runs)
        {
            var list = runs.Where(r => r.C1 >= r.C0).OrderBy(r => r.Row).ThenBy(r => r.C0).ToList();
            var res = new List<Run>(list.Count);
            foreach (var r in list)
            {
                if (res.Count > 0)
                {
                    var last = res[^1];
                    if (last.Row == r.Row && r.C0 <= last.C1 + 1)
                    {
                        res[^1] = new Run(last.Row, last.C0, Math.Max(last.C1, r.C1));
                        continue;
                    }
                }
                res.Add(r);
            }
            return res.ToArray();
        }

        /// <summary>Region of the points (row, col) for which inside is true, over a bounding box.</summary>
        public static RegionData FromPredicate(int row0, int col0, int row1, int col1, Func<int, int, bool> inside)
        {
            var runs = new List<Run>();
            for (int r = row0; r <= row1; r++)
            {
                int start = int.MinValue;
                for (int c = col0; c <= col1 + 1; c++)
                {
                    bool v = c <= col1 && inside(r, c);
                    if (v && start == int.MinValue) start = c;
                    else if (!v && start != int.MinValue) { runs.Add(new Run(r, start, c - 1)); start = int.MinValue; }
                }
            }
            return new RegionData(runs.ToArray(), true);
        }

        /// <summary>Region of the set cells of a mask whose top-left pixel is (row0, col0).</summary>
        public static RegionData FromMask(bool[,] mask, int row0 = 0, int col0 = 0)
        {
            int h = mask.GetLength(0), w = mask.GetLength(1);
            return FromPredicate(row0, col0, row0 + h - 1, col0 + w - 1, (r, c) => mask[r - row0, c - col0]);
        }

        public static RegionData FromPoints(IEnumerable<(int Row, int Col)> pts)
            => new RegionData(pts.Select(p => new Run(p.Row, p.Col, p.Col)));

        public static RegionData Rectangle(int r0, int c0, int r1, int c1)
        {
            var runs = new List<Run>();
            for (int r = r0; r <= r1; r++) runs.Add(new Run(r, c0, c1));
            return new RegionData(runs);
        }

        public long Area { get { long a = 0; foreach (var r in Runs) a += r.C1 - r.C0 + 1; return a; } }
        public bool IsEmpty => Runs.Length == 0;

        public IEnumerable<(int Row, int Col)> Pixels()
        {
            foreach (var r in Runs)
                for (int c = r.C0; c <= r.C1; c++) yield return (r.Row, c);
        }

        public bool Contains(int row, int col)
        {
            int lo = 0, hi = Runs.Length - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                var m = Runs[mid];
                if (m.Row < row || (m.Row == row && m.C1 < col)) lo = mid + 1;
                else if (m.Row > row || m.C0 > col) hi = mid - 1;
                else return true;
            }
            return false;
        }

        /// <summary>Bounding box (inclusive); (0,0,-1,-1) when empty.</summary>
        public (int R0, int C0, int R1, int C1) BBox()
        {
            if (Runs.Length == 0) return (0, 0, -1, -1);
            int c0 = int.MaxValue, c1 = int.MinValue;
            foreach (var r in Runs) { c0 = Math.Min(c0, r.C0); c1 = Math.Max(c1, r.C1); }
            return (Runs[0].Row, c0, Runs[^1].Row, c1);
        }

        public (double Row, double Col) Centroid()
        {
            double a = 0, sr = 0, sc = 0;
            foreach (var r in Runs)
            {
                int n = r.C1 - r.C0 + 1;
                a += n; sr += (double)r.Row * n; sc += (r.C0 + r.C1) * 0.5 * n;
            }
            return a == 0 ? (0, 0) : (sr / a, sc / a);
        }

        private static Dictionary<int, List<(int, int)>> ByRow(RegionData d)
        {
            var m = new Dictionary<int, List<(int, int)>>();
            foreach (var r in d.Runs)
            {
                if (!m.TryGetValue(r.Row, out var l)) m[r.Row] = l = new List<(int, int)>();
                l.Add((r.C0, r.C1));
            }
            return m;
        }

        public RegionData Union(RegionData o) => new RegionData(Runs.Concat(o.Runs));

        public RegionData Intersect(RegionData o)
        {
            var b = ByRow(o);
            var res = new List<Run>();
            foreach (var r in Runs)
            {
                if (!b.TryGetValue(r.Row, out var l)) continue;
                foreach (var (c0, c1) in l)
                {
                    int s = Math.Max(c0, r.C0), e = Math.Min(c1, r.C1);
                    if (s <= e) res.Add(new Run(r.Row, s, e));
                }
            }
            return new RegionData(res);
        }

        public RegionData Difference(RegionData o)
        {
            var b = ByRow(o);
            var res = new List<Run>();
            foreach (var r in Runs)
            {
                if (!b.TryGetValue(r.Row, out var l)) { res.Add(r); continue; }
                int start = r.C0;
                foreach (var (c0, c1) in l)
                {
                    if (c1 < start || c0 > r.C1) continue;
                    if (c0 > start) res.Add(new Run(r.Row, start, c0 - 1));
                    start = Math.Max(start, c1 + 1);
                }
                if (start <= r.C1) res.Add(new Run(r.Row, start, r.C1));
            }
            return new RegionData(res);
        }

        public RegionData Translate(int dr, int dc) => new RegionData(Runs.Select(r => new Run(r.Row + dr, r.C0 + dc, r.C1 + dc)).ToArray(), true);

        /// <summary>Mask of the region over its bounding box, with a margin of pad pixels.</summary>
        public bool[,] ToMask(out int row0, out int col0, int pad = 0)
        {
            var (r0, c0, r1, c1) = BBox();
            row0 = r0 - pad; col0 = c0 - pad;
            var m = new bool[Math.Max(0, r1 - r0 + 1 + 2 * pad), Math.Max(0, c1 - c0 + 1 + 2 * pad)];
            foreach (var r in Runs)
                for (int c = r.C0; c <= r.C1; c++) m[r.Row - row0, c - col0] = true;
            return m;
        }
    }

    /// <summary>A byte image with 1 or 3 channels and a domain. ReduceDomain shares the pixel planes.</summary>
    internal sealed class ImageData
    {
        public int Width, Height;
        public byte[][] Channels;
        public RegionData Domain;

        public ImageData(int width, int height, byte[][] channels, RegionData domain = null)
        {
            Width = width; Height = height; Channels = channels;
            Domain = domain ?? RegionData.Rectangle(0, 0, height - 1, width - 1);
        }

        public static ImageData Blank(int width, int height, int channels)
            => new ImageData(width, height, Enumerable.Range(0, channels).Select(_ => new byte[width * height]).ToArray());

        public byte Get(int ch, int row, int col) => Channels[ch][row * Width + col];

        /// <summary>Grey value with the border mirrored, as filters read it.</summary>
        public byte GetMirrored(int ch, int row, int col)
        {
            row = Mirror(row, Height); col = Mirror(col, Width);
            return Channels[ch][row * Width + col];
        }

        private static int Mirror(int i, int n)
        {
            if (n == 1) return 0;
            while (i < 0 || i >= n) i = i < 0 ? -i - 1 : 2 * n - i - 1;
            return i;
        }

        public ImageData WithDomain(RegionData domain) => new ImageData(Width, Height, Channels, domain);

        public ImageData Copy() => new ImageData(Width, Height, Channels.Select(c => (byte[])c.Clone()).ToArray(), Domain);

        /// <summary>The domain clipped to the image.</summary>
        public RegionData ClippedDomain() => Domain.Intersect(RegionData.Rectangle(0, 0, Height - 1, Width - 1));
    }

    /// <summary>A contour: a polyline of sub-pixel points.</summary>
    internal sealed class ContData
    {
        public double[] Rows, Cols;
        public ContData(double[] rows, double[] cols) { Rows = rows; Cols = cols; }
    }

    /// <summary>A tuple of iconic objects: images, regions or contours.</summary>
    public partial class HObject : IDisposable
    {
        internal List<object> Items = new List<object>();

        public HObject() { }

        internal HObject(IEnumerable<object> items) { Items = items.ToList(); }

        public void GenEmptyObj() { Items = new List<object>(); }

        public int CountObj() => Items.Count;

        /// <summary>
        /// Dispose does nothing in this stub, unlike HalconDotNet, where disposing an HObject
        /// releases the iconic object it holds in the library's native memory.
        /// </summary>
        public void Dispose() { }

        internal IEnumerable<RegionData> Regions() => Items.Select(i => i as RegionData ?? (i as ImageData)?.Domain ?? RegionData.Empty);

        internal IEnumerable<ImageData> Images() => Items.OfType<ImageData>();

        internal ImageData Image => Items.Count > 0 && Items[0] is ImageData d ? d : throw new HOperatorException("no image in object");

        internal RegionData Region => Items.Count > 0 ? Regions().First() : RegionData.Empty;
    }

    /// <summary>The error the stand-in throws where the library would report an operator error.</summary>
    public class HOperatorException : Exception
    {
        public HOperatorException(string message) : base(message) { }
    }
}
