// Stand-in for the HALCON .NET library (HalconDotNet), written from the project's callers in plain C#.
// The XLD operators of HOperatorSet: region borders as contours, polygon contours, and the
// minimum distance between contours.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        /// <summary>As HRegion.GenContourRegionXld, for every region in the object.</summary>
        public static void GenContourRegionXld(HObject regions, out HObject contours, HTuple mode)
        {
            contours = new HXLDCont(Xld.BorderContours(regions, mode.S));
        }

        /// <summary>One polyline contour through the points; a single point is allowed.</summary>
        public static void GenContourPolygonXld(out HObject contour, HTuple row, HTuple col)
        {
            contour = new HXLDCont(new List<object> { Xld.Polygon(row, col) });
        }

        /// <summary>
        /// Minimum distance from the points of contour 1 to the segments of contour 2 (a
        /// one-point contour counts as its point), with the closest point on each.
        /// </summary>
        public static void DistanceCcMinPoints(HObject contour1, HObject contour2, HTuple mode, out HTuple distanceMin, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            double best = double.MaxValue, br1 = 0, bc1 = 0, br2 = 0, bc2 = 0;
            var conts2 = Xld.Contours(contour2).Where(c => c.Rows.Length > 0).ToList();
            foreach (var c1 in Xld.Contours(contour1))
            {
                for (int i = 0; i < c1.Rows.Length; i++)
                {
                    double pr = c1.Rows[i], pc = c1.Cols[i];
                    foreach (var c2 in conts2)
                    {
                        int n = c2.Rows.Length;
                        for (int j = 0; j < Math.Max(1, n - 1); j++)
                        {
                            double ar = c2.Rows[j], ac = c2.Cols[j];
                            double er = n > 1 ? c2.Rows[j + 1] : ar, ec = n > 1 ? c2.Cols[j + 1] : ac;
                            double sr = er - ar, sc = ec - ac, len2 = sr * sr + sc * sc;
                            double t = len2 > 0 ? Math.Clamp(((pr - ar) * sr + (pc - ac) * sc) / len2, 0, 1) : 0;
                            double qr = ar + t * sr, qc = ac + t * sc;
                            double d = Math.Sqrt((pr - qr) * (pr - qr) + (pc - qc) * (pc - qc));
                            if (d < best)
                            {
                                best = d; br1 = pr; bc1 = pc; br2 = qr; bc2 = qc;
                            }
                        }
                    }
                }
            }
            if (best == double.MaxValue)
            {
                throw new HOperatorException("DistanceCcMinPoints: a contour has no points");
            }
            distanceMin = new HTuple(best);
            row1 = new HTuple(br1); column1 = new HTuple(bc1);
            row2 = new HTuple(br2); column2 = new HTuple(bc2);
        }
    }
}
