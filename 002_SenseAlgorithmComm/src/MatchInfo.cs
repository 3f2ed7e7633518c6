using System.Collections.Generic;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// Shape-model search settings. angleStart and angleEnd are degrees; the search turns the model
    /// from angleStart to angleEnd. minScore is a percentage. imgspace is the colour
    /// space searched; chipspace lists the spaces used for chip matching.
    /// </summary>
    public class MatchInfo
    {
        public ImageSpace imgspace { get; set; }
        public List<ImageSpace> chipspace { get; set; } = new List<ImageSpace>();
        public double angleStart { get; set; }
        public double angleEnd { get; set; }
        public double minScore { get; set; }
        public double overLap { get; set; }
        public int numLevels { get; set; }
        public double greediness { get; set; }
    }
}
