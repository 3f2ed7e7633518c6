using System.Collections.Generic;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// One product (material): the root of its product.xml. The position members it inherits are
    /// the legacy product-level settings, copied into position 1 when the file has no positions.
    /// </summary>
    public class ProductInfo : PositionInfo
    {
        public string materialID { get; set; }
        public string xmlName { get; set; }
        public string model { get; set; }
        public List<PositionInfo> Positions { get; set; } = new List<PositionInfo>();
        public List<DefectClass> NGClasses { get; set; } = new List<DefectClass>();
        public LaserConfigInfo LaserConfig { get; set; } = new LaserConfigInfo();

        /// <summary>
        /// The position whose id is pos, or null when the product has none.
        /// </summary>
        public PositionInfo GetPos(int pos)
        {
            return Positions.Find(p => p.id == pos);
        }

        /// <summary>
        /// The name of the NG class with that id, or "" when there is none.
        /// </summary>
        public string GetNGClassName(int defectID)
        {
            DefectClass dc = GetDefectByID(defectID);
            return dc == null ? "" : dc.DefectName;
        }

        /// <summary>
        /// The NG class with that id, or null.
        /// </summary>
        public DefectClass GetDefectByID(int id)
        {
            return NGClasses.Find(c => c.ID == id);
        }
    }
}
