using HalconDotNet;
using System;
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
        public static void SortMatchPlus(ProductInfo product, HTuple rows, HTuple cols, HTuple productState, HTuple algorithmState, ref ResultInfo result, ParamFile paramFile, bool fill)
        {
            throw new NotImplementedException();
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
