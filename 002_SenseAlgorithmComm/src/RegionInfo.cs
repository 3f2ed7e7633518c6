namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// One inspection region of a position and the checks run in it. Every check object exists
    /// from construction, so a product.xml that leaves one out still loads usable defaults.
    /// OffsetAngle is in thousandths of a radian.
    /// </summary>
    public class RegionInfo
    {
        public int id { get; set; }
        public bool enabled { get; set; }
        public bool ChipMacth { get; set; }
        public int ChipMatchIndex { get; set; }
        public double OffsetRow { get; set; }
        public double OffsetCol { get; set; }
        public double OffsetAngle { get; set; }
        public ThreDefectInfo HeiDianDefect { get; set; } = new ThreDefectInfo();
        public DynDefectInfo HeiXianDefect { get; set; } = new DynDefectInfo();
        public DynDefectInfo HeiDianDefect1 { get; set; } = new DynDefectInfo();
        public DynDefectInfo HeiXianDefect1 { get; set; } = new DynDefectInfo();
        public OffsetDetectInfo offsetDefect { get; set; } = new OffsetDetectInfo();
        public LinesDetectInfo psLinesDefect { get; set; } = new LinesDetectInfo();
        public LinesDetectInfo LinesDefect { get; set; } = new LinesDetectInfo();
        public MeasureInfo MeasureDefect { get; set; } = new MeasureInfo();
        public AiDetectInfo AiDefect { get; set; } = new AiDetectInfo();
    }

    /// <summary>
    /// The model pose of one chip region, used to place the chip check after matching.
    /// </summary>
    public class ChipRegionInfo
    {
        public double ModelRow { get; set; }
        public double ModelCol { get; set; }
        public double ModelAngle { get; set; }
    }
}
