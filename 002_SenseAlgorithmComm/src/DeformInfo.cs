using System;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// The deformation of one region of a field of view. It holds no HALCON object yet, so
    /// Dispose has nothing to release.
    /// </summary>
    public class DeformInfo : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
