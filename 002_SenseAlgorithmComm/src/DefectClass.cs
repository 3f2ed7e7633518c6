namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// One NG class of a product: its id, name, display colour, the id reported for it and its
    /// level. A class not found keeps level 1000, the lowest priority.
    /// </summary>
    public class DefectClass
    {
        public int ID { get; set; }
        public string DefectName { get; set; }
        public string Color { get; set; }
        public int ReportID { get; set; }
        public int NGLevel { get; set; } = 1000;
    }
}
