using HalconDotNet;
using System.Collections.Generic;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// The HALCON models and regions loaded for a product, keyed by position number
    /// ((int)InspectPos). Not written to XML.
    /// </summary>
    public class ParamFile
    {
        public Dictionary<int, List<HShapeModel>> Models { get; set; } = new Dictionary<int, List<HShapeModel>>();
        public Dictionary<int, List<List<HRegion>>> Regions { get; set; } = new Dictionary<int, List<List<HRegion>>>();
        public Dictionary<int, List<List<HShapeModel>>> ChipModels { get; set; } = new Dictionary<int, List<List<HShapeModel>>>();
        public Dictionary<int, List<List<HRegion>>> ChipRegions { get; set; } = new Dictionary<int, List<List<HRegion>>>();
        public Dictionary<int, List<HXLDCont>> ModelContours { get; set; } = new Dictionary<int, List<HXLDCont>>();
        public Dictionary<int, List<List<HShapeModel[]>>> OffsetModels { get; set; } = new Dictionary<int, List<List<HShapeModel[]>>>();
        public HOCRMlp OcrMlp { get; set; }
    }
}
