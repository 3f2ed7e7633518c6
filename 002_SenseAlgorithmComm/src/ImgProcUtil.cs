using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// Image helpers shared by the inspection and the laser calibration.
    /// </summary>
    public static class ImgProcUtil
    {
        /// <summary>
        /// Sorts unordered chip or point centres into rows (top to bottom, keys 1..n) of
        /// SmallInfos ordered left to right, filling missing grid cells when fill is set.
        /// </summary>
        /// <remarks>
        /// The pitch is position 1's DistanceX/DistanceY (the product's own when it has no position 1).
        /// Points whose rows (columns) lie within half a pitch of each other form one grid row
        /// (column); grid rows and columns are numbered in order from the top-left, counting whole
        /// missing ones from the spacing when fewer are found than the laser areas hold. The areas
        /// tile the grid: an area starts after the ChipNumX (ChipNumY) of the areas before it in its
        /// area row (column). X/Y are the indices inside the area, RegionX/RegionY its AreaIndexX/Y
        /// (-1 outside every area). At most one point a cell (the first given). With fill, empty
        /// cells inside an area get a point where the line through their grid row crosses the one
        /// through their grid column, marked IsFill. States and paramFile are not used here.
        /// </remarks>
        public static void SortMatchPlus(ProductInfo product, HTuple rows, HTuple cols, HTuple productState, HTuple algorithmState, ref ResultInfo result, ParamFile paramFile, bool fill)
        {
            PositionInfo pos = product.GetPos(1) ?? product;
            List<LaserAreaInfo> areas = product.LaserConfig?.LaserAreas ?? new List<LaserAreaInfo>();
            var blocks = areas.Select(a => (Area: a,
                Col0: areas.Where(p => p.AreaIndexY == a.AreaIndexY && p.AreaIndexX < a.AreaIndexX).Sum(p => p.ChipNumX),
                Row0: areas.Where(p => p.AreaIndexX == a.AreaIndexX && p.AreaIndexY < a.AreaIndexY).Sum(p => p.ChipNumY))).ToList();
            int expectCols = blocks.Select(b => b.Col0 + b.Area.ChipNumX).DefaultIfEmpty(0).Max();
            int expectRows = blocks.Select(b => b.Row0 + b.Area.ChipNumY).DefaultIfEmpty(0).Max();
            int n = Math.Min(rows.Length, cols.Length);
            double[] r = new double[n], c = new double[n];
            for (int i = 0; i < n; i++) { r[i] = rows[i].D; c[i] = cols[i].D; }
            int[] gy = GridIndex(r, pos.DistanceY, expectRows, out int nRows);
            int[] gx = GridIndex(c, pos.DistanceX, expectCols, out int nCols);
            // Line of each grid row (row = a + b * column) and column (column = a + b * row).
            var rowLines = GridLines(gy, nRows, c, r);
            var colLines = GridLines(gx, nCols, r, c);
            var cell = new Dictionary<(int, int), int>();
            for (int i = 0; i < n; i++) cell.TryAdd((gy[i], gx[i]), i);
            result = new ResultInfo { SmallsByRow = new Dictionary<int, SmallInfoMap>() };
            for (int y = 0; y < nRows; y++)
            {
                var map = new SmallInfoMap { RowIndex = y + 1 };
                for (int x = 0; x < nCols; x++)
                {
                    var b = blocks.FirstOrDefault(k => x >= k.Col0 && x < k.Col0 + k.Area.ChipNumX && y >= k.Row0 && y < k.Row0 + k.Area.ChipNumY);
                    bool found = cell.TryGetValue((y, x), out int i);
                    if (!found && (!fill || b.Area == null)) continue;
                    var small = new SmallInfo
                    {
                        X = b.Area == null ? x : x - b.Col0,
                        Y = b.Area == null ? y : y - b.Row0,
                        RegionX = b.Area?.AreaIndexX ?? -1,
                        RegionY = b.Area?.AreaIndexY ?? -1,
                        IsFill = !found,
                    };
                    if (found)
                    {
                        small.Row = r[i];
                        small.Column = c[i];
                    }
                    else
                    {
                        var (ra, rb) = rowLines[y];
                        var (ca, cb) = colLines[x];
                        small.Row = (ra + rb * ca) / (1 - rb * cb);
                        small.Column = ca + cb * small.Row;
                    }
                    map.SmallInfos.Add(small);
                }
                result.SmallsByRow[y + 1] = map;
            }
        }

        /// <summary>
        /// The 0-based grid index of each value: sorted values within half a pitch of the one before
        /// share an index. Consecutive groups are one index apart, or as many pitches as their means
        /// are apart when fewer than expected groups were found.
        /// </summary>
        private static int[] GridIndex(double[] v, double pitch, int expected, out int count)
        {
            int[] order = Enumerable.Range(0, v.Length).OrderBy(i => v[i]).ToArray();
            var groups = new List<List<int>>();
            for (int k = 0; k < order.Length; k++)
            {
                if (k == 0 || v[order[k]] - v[order[k - 1]] > pitch / 2) groups.Add(new List<int>());
                groups[^1].Add(order[k]);
            }
            int[] index = new int[v.Length];
            int g = 0;
            for (int k = 0; k < groups.Count; k++)
            {
                if (k > 0)
                {
                    double gap = groups[k].Average(i => v[i]) - groups[k - 1].Average(i => v[i]);
                    g += groups.Count < expected && pitch > 0 ? Math.Max(1, (int)Math.Round(gap / pitch)) : 1;
                }
                foreach (int i in groups[k]) index[i] = g;
            }
            count = groups.Count == 0 ? 0 : g + 1;
            return index;
        }

        /// <summary>
        /// Least-squares line dep = a + b * ind through the points of each grid index (a level line
        /// through one point); an index without points takes the line interpolated from its neighbours.
        /// </summary>
        private static (double A, double B)[] GridLines(int[] index, int count, double[] ind, double[] dep)
        {
            var lines = new (double A, double B)?[count];
            for (int g = 0; g < count; g++)
            {
                int[] pts = Enumerable.Range(0, index.Length).Where(i => index[i] == g).ToArray();
                if (pts.Length == 0) continue;
                double mi = pts.Average(i => ind[i]), md = pts.Average(i => dep[i]);
                double sxx = pts.Sum(i => (ind[i] - mi) * (ind[i] - mi)), sxy = pts.Sum(i => (ind[i] - mi) * (dep[i] - md));
                double b = sxx > 1e-9 ? sxy / sxx : 0;
                lines[g] = (md - b * mi, b);
            }
            var res = new (double A, double B)[count];
            for (int g = 0; g < count; g++)
            {
                if (lines[g].HasValue) { res[g] = lines[g].Value; continue; }
                int lo = g - 1, hi = g + 1;
                while (!lines[lo].HasValue) lo--;
                while (!lines[hi].HasValue) hi++;
                double t = (double)(g - lo) / (hi - lo);
                var (a0, b0) = lines[lo].Value;
                var (a1, b1) = lines[hi].Value;
                res[g] = (a0 + t * (a1 - a0), b0 + t * (b1 - b0));
            }
            return res;
        }

        /// <summary>
        /// The four corners of the smallest rotated rectangle around region, in consecutive order
        /// (each corner is next to the one before), as 4-element row and column tuples.
        /// </summary>
        public static void GetRect2Point(HRegion region, out HTuple rows, out HTuple cols)
        {
            region.SmallestRectangle2(out double row, out double column, out double phi, out double length1, out double length2);
            // Half axes in (row, column): the long one points along phi (counter-clockwise from
            // the column axis, rows growing downwards), the short one at right angles to it.
            double aRow = -Math.Sin(phi) * length1;
            double aCol = Math.Cos(phi) * length1;
            double bRow = -Math.Cos(phi) * length2;
            double bCol = -Math.Sin(phi) * length2;
            double[] signA = { 1, -1, -1, 1 };
            double[] signB = { 1, 1, -1, -1 };
            rows = new HTuple();
            cols = new HTuple();
            for (int i = 0; i < 4; i++)
            {
                rows[i] = row + signA[i] * aRow + signB[i] * bRow;
                cols[i] = column + signA[i] * aCol + signB[i] * bCol;
            }
        }

        /// <summary>
        /// Mixes three single-channel images of the same size into one byte image,
        /// rScale * r + gScale * g + bScale * b per pixel, rounded and clipped to 0..255. The
        /// caller owns the result.
        /// </summary>
        public static HImage MergeImage(HImage r, HImage g, HImage b, double rScale, double gScale, double bScale)
        {
            r.GetImageSize(out int width, out int height);
            HRegion full = new HRegion();
            full.GenRectangle1(0, 0, height - 1, width - 1);
            full.GetRegionPoints(out HTuple rows, out HTuple cols);
            full.Dispose();
            HTuple vr = r.GetGrayval(rows, cols);
            HTuple vg = g.GetGrayval(rows, cols);
            HTuple vb = b.GetGrayval(rows, cols);
            byte[] pixels = new byte[width * height];
            int n = rows.Length;
            for (int i = 0; i < n; i++)
            {
                double v = rScale * vr[i].D + gScale * vg[i].D + bScale * vb[i].D;
                v = Math.Round(v, MidpointRounding.AwayFromZero);
                pixels[rows[i].I * width + cols[i].I] = (byte)Math.Clamp(v, 0, 255);
            }
            HImage merged = new HImage();
            GCHandle handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                merged.GenImage1("byte", width, height, handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
            return merged;
        }
    }
}
