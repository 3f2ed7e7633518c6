using HalconDotNet;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// A candidate flaw region with its description, image channel and area ratio.
    /// CalFeatures fills the display features from hRegion.
    /// </summary>
    public class PreFlawInfo
    {
        public string desc { get; set; }
        public HRegion hRegion { get; set; }
        public int imgChannel { get; set; }
        public int area_rate { get; set; }
        public int area { get; set; }
        public double row { get; set; }
        public double column { get; set; }
        public int width { get; set; }
        public int height { get; set; }

        /// <summary>
        /// Area, centre and bounding-box size of hRegion (all of its parts together). A null
        /// hRegion leaves them 0.
        /// </summary>
        public void CalFeatures()
        {
            area = 0;
            row = 0;
            column = 0;
            width = 0;
            height = 0;
            if (hRegion == null)
                return;
            using (HRegion all = hRegion.Union1())
            {
                area = all.AreaCenter(out double r, out double c);
                if (area == 0)
                    return;
                row = r;
                column = c;
                all.SmallestRectangle1(out int row1, out int column1, out int row2, out int column2);
                width = column2 - column1 + 1;
                height = row2 - row1 + 1;
            }
        }
    }

    /// <summary>
    /// A confirmed flaw: a PreFlawInfo plus its count and the region and defect it belongs to.
    /// </summary>
    public class FlawInfo : PreFlawInfo
    {
        public int num { get; set; }
        public int regionID { get; set; }
        public int defectID { get; set; }
        public int defectIndex { get; set; }
    }
}
