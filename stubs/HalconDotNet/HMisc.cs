// Stand-in for the HALCON .NET library (HalconDotNet), written from the project's callers in plain C#.
// HMisc holds the geometry the callers use as static members; HDevDisposeHelper is a no-op scope.
using System;
using System.Collections.Generic;

namespace HalconDotNet
{
    public static class HMisc
    {
        /// <summary>
        /// Signed angle from line A to line B in (-pi, pi], counter-clockwise positive on screen (rows point down);
        /// element-wise over the line pairs.
        /// </summary>
        public static HTuple AngleLl(HTuple rowA1, HTuple columnA1, HTuple rowA2, HTuple columnA2, HTuple rowB1, HTuple columnB1, HTuple rowB2, HTuple columnB2)
        {
            int n = HTuple.BroadcastLength(rowA1, columnA1, rowA2, columnA2, rowB1, columnB1, rowB2, columnB2);
            var res = new List<double>(n);
            for (int i = 0; i < n; i++)
            {
                double angA = Math.Atan2(-(rowA2.DAt(i) - rowA1.DAt(i)), columnA2.DAt(i) - columnA1.DAt(i));
                double angB = Math.Atan2(-(rowB2.DAt(i) - rowB1.DAt(i)), columnB2.DAt(i) - columnB1.DAt(i));
                double d = angB - angA;
                while (d <= -Math.PI) d += 2 * Math.PI;
                while (d > Math.PI) d -= 2 * Math.PI;
                res.Add(d);
            }
            return HTuple.FromD(res);
        }
    }

    /// <summary>A scope object of HDevelop's exported code; nothing is registered with it.</summary>
    public class HDevDisposeHelper : IDisposable
    {
        public HDevDisposeHelper() { }

        public void Dispose() { }
    }
}
