using System;
using System.Collections.Generic;

namespace Sense.Algorithm.PCB
{
    /// <summary>
    /// Maps pixel positions to real positions from a set of calibration pairs.
    /// </summary>
    public class FastCoordinateTransformer
    {
        /// <summary>
        /// Builds the mapping from the calibration pairs.
        /// </summary>
        public void Initialize(List<CalibrationPoint> points)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The real (row, column) of a pixel position.
        /// </summary>
        public (double, double) Transform(double row, double col)
        {
            throw new NotImplementedException();
        }
    }
}
