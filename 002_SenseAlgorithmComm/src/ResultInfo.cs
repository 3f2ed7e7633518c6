using System.Collections.Generic;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// The fields of view of one inspection, one SmallInfoMap per row, keyed by the 1-based row
    /// number from the top.
    /// </summary>
    public class ResultInfo
    {
        public Dictionary<int, SmallInfoMap> SmallsByRow { get; set; } = new Dictionary<int, SmallInfoMap>();
    }
}
