using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// The program settings (root of appconfig.xml): the products, which one is inspected, the
    /// display and image-saving switches and the laser calibration plate. CurrProduct is chosen
    /// from products when the settings are read, so it is not written to the file.
    /// </summary>
    public class AppCfgInfo
    {
        [XmlIgnore]
        public ProductInfo CurrProduct { get; set; }
        public List<ProductInfo> products { get; set; } = new List<ProductInfo>();
        public int currrentProductID { get; set; }
        public int setProductID { get; set; }
        public bool showMode { get; set; }
        public bool onlyRough { get; set; }
        public bool SaveNoChip { get; set; }
        public string SaveDisk { get; set; } = "F";
        public string save_path { get; set; }
        public bool save_ng { get; set; }
        public bool save_ok { get; set; }
        public int save_ok_count { get; set; }
        public string MachinePath { get; set; }
        public LaserCaliInfo LaserCali { get; set; } = new LaserCaliInfo();

        /// <summary>
        /// The product with that id, or null.
        /// </summary>
        public ProductInfo GetProduct(int id)
        {
            return products.Find(p => p.id == id);
        }
    }

    /// <summary>
    /// The network port settings; nothing in them is read yet.
    /// </summary>
    public class LanInfo
    {
    }
}
