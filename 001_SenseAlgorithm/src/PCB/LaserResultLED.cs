using System.Collections.Generic;

namespace Sense.Algorithm.PCB
{
    /// <summary>
    /// The laser result sent as JSON: a title and one string array per point. The member names
    /// are the JSON keys.
    /// </summary>
    public class LaserResultLED
    {
        public string title { get; set; }
        public List<string[]> result_list { get; set; } = new List<string[]>();
    }
}
