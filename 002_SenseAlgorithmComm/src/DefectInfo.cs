/*
 * Declares the settings record of a blob check and a subclass for dynamic segmentation. Both are
 * plain get/set property bags with no logic, so every limit, flag and list here is only data for
 * other code to read. Defaults come from the C# initializers, and the TypeConverter attributes
 * decide how a property grid shows each type.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// Settings of one blob check (static grey thresholds, dynamic threshold, area, count and
    /// shape-feature limits). Read from product.xml and edited in a property grid through
    /// DefectInfoConverter. A threshold pair 2 or 3 with a negative limit is not used.
    /// </summary>
    [TypeConverter(typeof(DefectInfoConverter))]
    public class DefectInfo : DefectBaseInfo
    {
        /// <summary>
        /// The integer settings below have no initializer except the last four, so a fresh object,
        /// or a file without the element, leaves them at 0. Nothing in this class checks ranges or
        /// the order of a down value against its up value.
        /// </summary>
        public int id { get; set; }
        public int regionid { get; set; }
        public int threshold { get; set; }
        public int thresholddown { get; set; }
        public int thresholdup { get; set; }
        public int areaScalearea { get; set; }
        public int baseRegion { get; set; }
        public int areaAddarea { get; set; }
        public int num1area { get; set; }
        public int num1 { get; set; }
        public int erovalue1 { get; set; }
        public int logicvalue1 { get; set; }
        public int logicvalue2 { get; set; }
        public int logicvalue3 { get; set; }
        public int logicvalue4 { get; set; }
        public int matrixwidth { get; set; }
        public int matrixheight { get; set; }
        public int threfun { get; set; }
        public int areafunScalearea { get; set; }
        public int areafunAddarea { get; set; }
        public int num2area { get; set; }
        public int num2 { get; set; }
        public int erovalue2 { get; set; }
        public int NeiberThreDown { get; set; }
        public int NeiberThreUp { get; set; }
        /// <summary>
        /// XmlSerializer builds the object through the default constructor before reading, so these
        /// -1 defaults survive when product.xml lacks the elements. A pair left at -1 then stays
        /// unused, as the class summary describes, and the third pair below works the same way.
        /// </summary>
        public int thresholddown2 { get; set; } = -1;
        public int thresholdup2 { get; set; } = -1;
        public int thresholddown3 { get; set; } = -1;
        public int thresholdup3 { get; set; } = -1;
        /// <summary>
        /// The double settings that follow start at 0.0, and no relation between area and areaUp is
        /// enforced here.
        /// </summary>
        public double area { get; set; }
        public double areaUp { get; set; }
        public double areaScale { get; set; }
        public double areaAdd { get; set; }
        public double areaAddMax { get; set; }
        public double widthfun { get; set; }
        public double heightfun { get; set; }
        public double areafun { get; set; }
        public double areafunScale { get; set; }
        public double areafunAdd { get; set; }
        public double closevalue { get; set; }
        public double openvalue { get; set; }
        public double OffSetValue { get; set; }
        /// <summary>
        /// From here to SkeletonUp, each feature is a bool switch followed by a Down and an Up
        /// double. The switches default to false, so a new object has every one of them off.
        /// </summary>
        public bool RoundnessEnable { get; set; }
        public double RoundnessDown { get; set; }
        public double RoundnessUp { get; set; }
        public bool CompactnessEnable { get; set; }
        public double CompactnessDown { get; set; }
        public double CompactnessUp { get; set; }
        public bool HolenumEnable { get; set; }
        public double HolenumDown { get; set; }
        public double HolenumUp { get; set; }
        public bool HoleAreaEnable { get; set; }
        public double HoleAreaDown { get; set; }
        public double HoleAreaUp { get; set; }
        public bool CircularityEnable { get; set; }
        public double CircularityDown { get; set; }
        public double CircularityUp { get; set; }
        public bool ConvextyEnable { get; set; }
        public double ConvextyDown { get; set; }
        public double ConvextyUp { get; set; }
        public bool RectangularityEnable { get; set; }
        public double RectangularityDown { get; set; }
        public double RectangularityUp { get; set; }
        public bool Rect2_len1Enable { get; set; }
        public double Rect2_len1Down { get; set; }
        public double Rect2_len1Up { get; set; }
        public bool Rect2_len2Enable { get; set; }
        public double Rect2_len2Down { get; set; }
        public double Rect2_len2Up { get; set; }
        public bool Rect2_rateEnable { get; set; }
        public double Rect2_rateDown { get; set; }
        public double Rect2_rateUp { get; set; }
        public bool Rect2_angleEnable { get; set; }
        public double Rect2_angleDown { get; set; }
        public double Rect2_angleUp { get; set; }
        public bool Dis_devEnabled { get; set; }
        public double Dis_devDown { get; set; }
        public double Dis_devUp { get; set; }
        public bool SkeletonEnabled { get; set; }
        public double SkeletonDown { get; set; }
        public double SkeletonUp { get; set; }
        public bool funenable { get; set; }
        public bool NeiberEnabled { get; set; }
        public bool ShowNeiber { get; set; }
        public bool filterBorder { get; set; }
        public bool areaReverse { get; set; }
        public bool areaScaleReverse { get; set; }
        public bool areaAddReverse { get; set; }
        public bool num1Reverse { get; set; }
        /// <summary>
        /// Each enum property starts at the enum's value 0 when it is not set or the file omits it,
        /// whether or not a member with that value exists.
        /// </summary>
        public DefectContrast contrast { get; set; }
        public ThresholdType thresholdType { get; set; }
        public LogicType logicType1 { get; set; }
        public LogicType logicType2 { get; set; }
        public LogicType logicType3 { get; set; }
        public LogicType logicType4 { get; set; }
        public FunType funtype { get; set; }
        public ConditionType Condition { get; set; }
        /// <summary>
        /// Both lists are created empty with the object, so a new instance gives zero entries
        /// rather than null. The setters can still replace them with null.
        /// </summary>
        public List<ColorPlus> colorPlus { get; set; } = new List<ColorPlus>();
        public List<SpaceLogic> SpaceLogics { get; set; } = new List<SpaceLogic>();
    }

    /// <summary>
    /// A blob check by dynamic segmentation: a DefectInfo plus the erosion applied to the region
    /// before the check, and whether each connected part is checked on its own.
    /// </summary>
    [TypeConverter(typeof(DynDefectInfoConverter))]
    public class DynDefectInfo : DefectInfo
    {
        /// <summary>
        /// TypeConverterAttribute allows one per type, so the DynDefectInfoConverter attribute on
        /// this class replaces the inherited DefectInfoConverter for DynDefectInfo objects.
        /// erovalue is a separate field from the inherited erovalue1 and erovalue2.
        /// </summary>
        public int erovalue { get; set; }
        public bool connInspect { get; set; }
    }
}
