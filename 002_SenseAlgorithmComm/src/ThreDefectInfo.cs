namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// Settings of the static grey-threshold spot check (RegionInfo.HeiDianDefect). The thresholds
    /// and morphology sizes are double, as the HALCON calls take them.
    /// </summary>
    public class ThreDefectInfo : DefectBaseInfo
    {
        public double thresholddown { get; set; }
        public double thresholdup { get; set; }
        public double closevalue { get; set; }
        public double openvalue { get; set; }
        public int erovalue1 { get; set; }
        public double area { get; set; }
        public double areaUp { get; set; }
        public bool areaSelectInvert { get; set; }
    }
}
