using System.Collections.Generic;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// The laser calibration plate: its point grid size and the grid index of its bottom-left
    /// point.
    /// </summary>
    public class LaserCaliInfo
    {
        public int PointNumX { get; set; }
        public int PointNumY { get; set; }
        public int PointLeftBottomX { get; set; }
        public int PointLeftBottomY { get; set; }
    }

    /// <summary>
    /// A product's laser marking settings: the areas of its chip grid, the pitch, the search
    /// rectangle (Row1, Col1, Row2, Col2), the chip match and the offset added to the physical
    /// coordinates.
    /// </summary>
    public class LaserConfigInfo
    {
        public List<LaserAreaInfo> LaserAreas { get; set; } = new List<LaserAreaInfo>();
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double Row1 { get; set; }
        public double Col1 { get; set; }
        public double Row2 { get; set; }
        public double Col2 { get; set; }
        public MatchInfo ChipMatch { get; set; } = new MatchInfo();
        public int DistanceX { get; set; }
        public int DistanceY { get; set; }
    }

    /// <summary>
    /// One block of the chip grid: its chip counts and its place among the blocks.
    /// </summary>
    public class LaserAreaInfo
    {
        public int ChipNumX { get; set; }
        public int ChipNumY { get; set; }
        public int AreaIndexX { get; set; }
        public int AreaIndexY { get; set; }
    }
}
