namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// The offset check result of one chip: whether it passed, whether the chip was matched, and
    /// its distance and angle from the model pose.
    /// </summary>
    public class OffsetData
    {
        public bool bRet { get; set; }
        public bool chipMatched { get; set; }
        public double Dist { get; set; }
        public double Angle { get; set; }

        public OffsetData(bool bRet, double dist, double angle)
        {
            this.bRet = bRet;
            Dist = dist;
            Angle = angle;
        }
    }
}
