namespace Sense.Algorithm.PCB
{
    /// <summary>
    /// A calibration pair: a point's pixel position and its real (physical) position.
    /// </summary>
    public class CalibrationPoint
    {
        public double PixelRow { get; set; }
        public double PixelCol { get; set; }
        public double RealRow { get; set; }
        public double RealCol { get; set; }
    }
}
