// Stand-in for the HALCON .NET library (HalconDotNet), written from the project's callers in plain C#.
// The HOperatorSet operators on control values: line angles and distances, and .tup files.
using System;
using System.Collections.Generic;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        public static void AngleLl(HTuple rowA1, HTuple columnA1, HTuple rowA2, HTuple columnA2, HTuple rowB1, HTuple columnB1, HTuple rowB2, HTuple columnB2, out HTuple angle)
        {
            angle = HMisc.AngleLl(rowA1, columnA1, rowA2, columnA2, rowB1, columnB1, rowB2, columnB2);
        }

        /// <summary>Minimum and maximum distance from the segment A to the infinite line through B1 and B2.</summary>
        public static void DistanceSl(HTuple rowA1, HTuple columnA1, HTuple rowA2, HTuple columnA2, HTuple rowB1, HTuple columnB1, HTuple rowB2, HTuple columnB2, out HTuple distanceMin, out HTuple distanceMax)
        {
            int n = HTuple.BroadcastLength(rowA1, columnA1, rowA2, columnA2, rowB1, columnB1, rowB2, columnB2);
            var min = new List<double>(n);
            var max = new List<double>(n);
            for (int i = 0; i < n; i++)
            {
                double d1 = SignedLineDistance(rowA1.DAt(i), columnA1.DAt(i), rowB1.DAt(i), columnB1.DAt(i), rowB2.DAt(i), columnB2.DAt(i));
                double d2 = SignedLineDistance(rowA2.DAt(i), columnA2.DAt(i), rowB1.DAt(i), columnB1.DAt(i), rowB2.DAt(i), columnB2.DAt(i));
                min.Add(d1 * d2 <= 0 ? 0 : Math.Min(Math.Abs(d1), Math.Abs(d2)));
                max.Add(Math.Max(Math.Abs(d1), Math.Abs(d2)));
            }
            distanceMin = HTuple.FromD(min);
            distanceMax = HTuple.FromD(max);
        }

        /// <summary>Distance from each point to the infinite line through (row1, column1) and (row2, column2).</summary>
        public static void DistancePl(HTuple row, HTuple column, HTuple row1, HTuple column1, HTuple row2, HTuple column2, out HTuple distance)
        {
            int n = HTuple.BroadcastLength(row, column, row1, column1, row2, column2);
            var res = new List<double>(n);
            for (int i = 0; i < n; i++)
                res.Add(Math.Abs(SignedLineDistance(row.DAt(i), column.DAt(i), row1.DAt(i), column1.DAt(i), row2.DAt(i), column2.DAt(i))));
            distance = HTuple.FromD(res);
        }

        /// <summary>Signed distance of (r, c) to the line through (r1, c1), (r2, c2); the distance to (r1, c1) if the line has no length.</summary>
        private static double SignedLineDistance(double r, double c, double r1, double c1, double r2, double c2)
        {
            double dr = r2 - r1, dc = c2 - c1, len = Math.Sqrt(dr * dr + dc * dc);
            if (len == 0) return Math.Sqrt((r - r1) * (r - r1) + (c - c1) * (c - c1));
            return ((r - r1) * dc - (c - c1) * dr) / len;
        }

        public static void ReadTuple(HTuple fileName, out HTuple tuple)
        {
            tuple = HTuple.ReadTuple(fileName);
        }

        public static void WriteTuple(HTuple tuple, HTuple fileName)
        {
            tuple.WriteTuple(fileName);
        }
    }
}
