namespace Sense.Algorithm.PCB
{
    /// <summary>
    /// One laser marking point: its grid label, where it was found in the image (pixel, after the
    /// layout transform, and the match), its physical position, and whether it was found.
    /// </summary>
    public class LaserPoint
    {
        public string RegionKey { get; set; }
        public int LabelX { get; set; }
        public int LabelY { get; set; }
        public double PixelRow { get; set; }
        public double PixelColumn { get; set; }
        public double TransRow { get; set; }
        public double TransColumn { get; set; }
        public double MatchRow { get; set; }
        public double MatchColumn { get; set; }
        public double PhysicRow { get; set; }
        public double PhysicColumn { get; set; }
        public bool IsFound { get; set; }
    }
}
