using HalconDotNet;
using System.Collections.Generic;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// The result of one check on one region: whether a defect was found, its regions, flaws,
    /// values and time. Lists and meaData exist from construction.
    /// </summary>
    public class DefectData
    {
        public bool Found { get; set; }
        public List<FlawInfo> flawInfos { get; set; } = new List<FlawInfo>();
        public List<PreFlawInfo> preFlawInfos { get; set; } = new List<PreFlawInfo>();
        public HRegion TransRegion { get; set; }
        public HRegion DefectRegion { get; set; }
        public HRegion TransRegionEro { get; set; }
        public double ProcTime { get; set; }
        public string funtype { get; set; }
        public double area { get; set; }
        public int DefectCount { get; set; }
        public double PixelValue { get; set; }
        public double RealValue { get; set; }
        public MeaData meaData { get; set; } = new MeaData();
        public int defectID { get; set; }
        public int regionID { get; set; }
        public int imgchannel { get; set; }
    }

    /// <summary>
    /// A measurement result for display: the measured value in pixels and in real units, where to
    /// write it, its colour, and the objects to draw.
    /// </summary>
    public class MeaData
    {
        public string Color { get; set; }
        public double PixelValue { get; set; }
        public double RealValue { get; set; }
        public double Row { get; set; }
        public double Col { get; set; }
        public List<HObject> hObjects { get; set; } = new List<HObject>();
    }
}
