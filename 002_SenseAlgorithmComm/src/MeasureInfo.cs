namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// Settings of one measurement check (RegionInfo.MeasureDefect): the shape to measure, the
    /// grey and area limits that find it, the edge search, and the pixel-to-real scale
    /// (real = pixel * SizeKValue + SizeBValue) with its accepted range.
    /// </summary>
    public class MeasureInfo : DefectBaseInfo
    {
        public string ShowColor { get; set; }
        public MeaShapeType MeaType { get; set; }
        public double ThreDown { get; set; }
        public double ThreUp { get; set; }
        public double AreaDown { get; set; }
        public double AreaUp { get; set; }
        public double SizeKValue { get; set; }
        public double SizeBValue { get; set; }
        public double RealSizeDown { get; set; }
        public double RealSizeUp { get; set; }
        public EdgeDir EdgeDir { get; set; }
        public EdgeDir EdgeDir1 { get; set; }
        public EdgePolarity EdgePola1 { get; set; }
        public EdgePolarity EdgePola2 { get; set; }
        public SelectType SeleType1 { get; set; }
        public SelectType SeleType2 { get; set; }
        public double EdgeThre { get; set; }
        public double EdgeWidth1 { get; set; }
        public double EdgeWidth2 { get; set; }
    }
}
