/*
 * Converts a DefectInfo to and from one line of text for property editors: ConvertTo writes 81
 * label:value pairs joined by commas in a fixed order, and ConvertFrom splits such a line back
 * into 81 values and parses each into the member at the same position. The two methods must list
 * the members in the same order, because reading goes by position alone and the labels are
 * dropped. A line that cannot be read is logged with the full input text, and the request then
 * goes to the base ExpandableObjectConverter.
 */
using Sense.Client.Proto;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// Gives DefectInfo a one-line text form; the position of each value in that line, not its
    /// label, says which member it belongs to.
    /// </summary>
    public class DefectInfoConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Only the DefectInfo target is added here; string output is left to the base converter's
        /// answer.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(DefectInfo))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Strings are accepted as input, though ConvertFrom only builds a DefectInfo when the text
        /// has at least one ':' and one ','.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
        {
            // String output for a DefectInfo is handled here, and a DefectInfo asked for as a
            // DefectInfo is returned as it is. Every other request goes to ExpandableObjectConverter.
            if (destinationType == typeof(string) && value is DefectInfo)
            {
                // The value is already known to be a DefectInfo from the check above, so the cast
                // cannot fail.
                DefectInfo di = (DefectInfo)value;

                // Several labels appear twice (面积, 比例最小面积, 面积比例, 累加最小面积, 面积累加, 个数, 缩进, 灰度下限,
                // 灰度上限), so a label cannot tell which member a value belongs to; only its position
                // can. Numbers and bools use ToString with the current culture, and bools come out
                // as "True" or "False", which bool.Parse reads back. Adding, removing or
                // reordering a pair here needs the same change to the indices and the count of 81
                // in ConvertFrom.
                return "序号:" + di.id.ToString() + "," +
                        "启用:" + di.enabled.ToString() + "," +
                        "区域序号:" + di.regionid.ToString() + "," +
                        "缺陷类型:" + di.defectID.ToString() + "," +
                        "缺陷名称:" + di.defectClass + "," +
                        "模板序号:" + di.modelChannel.ToString() + "," +
                        "缺陷对比:" + di.contrast.ToString() + "," +
                        "静态阈值:" + di.threshold.ToString() + "," +
                        "灰度下限:" + di.thresholddown.ToString() + "," +
                        "灰度上限:" + di.thresholdup.ToString() + "," +
                        "面积:" + di.area.ToString() + "," +
                        "面积上限:" + di.areaUp.ToString() + "," +
                        "比例最小面积:" + di.areaScalearea.ToString() + "," +
                        "面积比例:" + di.areaScale.ToString() + "," +
                        "比例区域:" + di.baseRegion.ToString() + "," +
                        "累加最小面积:" + di.areaAddarea.ToString() + "," +
                        "面积累加:" + di.areaAdd.ToString() + "," +
                        "数量最小面积:" + di.num1area.ToString() + "," +
                        "个数:" + di.num1.ToString() + "," +
                        "缩进:" + di.erovalue1.ToString() + "," +
                        "通道1逻辑:" + di.logicType1.ToString() + "," +
                        "通道1差异:" + di.logicvalue1.ToString() + "," +
                        "通道2逻辑:" + di.logicType2.ToString() + "," +
                        "通道2差异:" + di.logicvalue2.ToString() + "," +
                        "通道3逻辑:" + di.logicType3.ToString() + "," +
                        "通道3差异:" + di.logicvalue3.ToString() + "," +
                        "通道4逻辑:" + di.logicType4.ToString() + "," +
                        "通道4差异:" + di.logicvalue4.ToString() + "," +
                        "开启动态:" + di.funenable.ToString() + "," +
                        "方法类型:" + di.funtype.ToString() + "," +
                        "矩阵宽度:" + di.matrixwidth.ToString() + "," +
                        "矩阵高度:" + di.matrixheight.ToString() + "," +
                        "动态阈值:" + di.threfun.ToString() + "," +
                        "宽度:" + di.widthfun.ToString() + "," +
                        "高度:" + di.heightfun.ToString() + "," +
                        "面积:" + di.areafun.ToString() + "," +
                        "比例最小面积:" + di.areafunScalearea.ToString() + "," +
                        "面积比例:" + di.areafunScale.ToString() + "," +
                        "累加最小面积:" + di.areafunAddarea.ToString() + "," +
                        "面积累加:" + di.areafunAdd.ToString() + "," +
                        "个数最小面积:" + di.num2area.ToString() + "," +
                        "个数:" + di.num2.ToString() + "," +
                        "缩进:" + di.erovalue2.ToString() + "," +
                        "连接:" + di.closevalue.ToString() + "," +
                        "断开:" + di.openvalue.ToString() + "," +
                        "判断条件:" + di.Condition.ToString() + "," +
                        "圆满度启用:" + di.RoundnessEnable.ToString() + "," +
                        "圆满度下限:" + di.RoundnessDown.ToString() + "," +
                        "圆满度上限:" + di.RoundnessUp.ToString() + "," +
                        "紧密度启用:" + di.CompactnessEnable.ToString() + "," +
                        "紧密度下限:" + di.CompactnessDown.ToString() + "," +
                        "紧密度上限:" + di.CompactnessUp.ToString() + "," +
                        "空洞数启用:" + di.HolenumEnable.ToString() + "," +
                        "空洞数下限:" + di.HolenumDown.ToString() + "," +
                        "空洞数上限:" + di.HolenumUp.ToString() + "," +
                        "空洞面积启用:" + di.HoleAreaEnable.ToString() + "," +
                        "空洞面积下限:" + di.HoleAreaDown.ToString() + "," +
                        "空洞面积上限:" + di.HoleAreaUp.ToString() + "," +
                        "圆度启用:" + di.CircularityEnable.ToString() + "," +
                        "圆度下限:" + di.CircularityDown.ToString() + "," +
                        "圆度上限:" + di.CircularityUp.ToString() + "," +
                        "凸度启用:" + di.ConvextyEnable.ToString() + "," +
                        "凸度下限:" + di.ConvextyDown.ToString() + "," +
                        "凸度上限:" + di.ConvextyUp.ToString() + "," +
                        "矩形度启用:" + di.RectangularityEnable.ToString() + "," +
                        "矩形度下限:" + di.RectangularityDown.ToString() + "," +
                        "矩形度上限:" + di.RectangularityUp.ToString() + "," +
                        "矩形长度启用:" + di.Rect2_len1Enable.ToString() + "," +
                        "矩形长度下限:" + di.Rect2_len1Down.ToString() + "," +
                        "矩形长度上限:" + di.Rect2_len1Up.ToString() + "," +
                        "矩形宽度启用:" + di.Rect2_len2Enable.ToString() + "," +
                        "矩形宽度下限:" + di.Rect2_len2Down.ToString() + "," +
                        "矩形宽度上限:" + di.Rect2_len2Up.ToString() + "," +
                        "矩形长宽比启用:" + di.Rect2_rateEnable.ToString() + "," +
                        "矩形长宽比下限:" + di.Rect2_rateDown.ToString() + "," +
                        "矩形长宽比上限:" + di.Rect2_rateUp.ToString() + "," +
                        "邻域启用:" + di.NeiberEnabled.ToString() + "," +
                        "偏移距离:" + di.OffSetValue.ToString() + "," +
                        "灰度下限:" + di.NeiberThreDown.ToString() + "," +
                        "灰度上限:" + di.NeiberThreUp.ToString() + "," +
                        "显示邻域:" + di.ShowNeiber.ToString();
            }
            // A DefectInfo asked for as a DefectInfo is returned as the same instance.
            if (destinationType == typeof(DefectInfo) && value is DefectInfo)
                return value;

            // Every other pairing of value and target type is left to ExpandableObjectConverter.
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// All parsing below uses the current culture; the culture argument is only passed on to
        /// the base converter.
        /// </summary>
        public override object? ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                try
                {
                    string s = (string)value;
                    int colon = s.IndexOf(':');
                    int comma = s.IndexOf(',');
                    // Text without any ':' or ',' skips parsing and goes straight to the base
                    // converter, without a log entry.
                    if (colon != -1 && comma != -1)
                    {
                        List<string> v = new List<string>();
                        // Example: in "序号:3,启用:True,..." the first colon is at index 2 and the
                        // first comma at index 4, so Substring(3, 1) gives "3" for v[0].
                        v.Add(s.Substring(colon + 1, comma - colon - 1));
                        // Exactly 81 values are collected, indices 0 to 80. Each step looks for
                        // the next colon and comma after the previous comma; the last value ends
                        // at the end of the text.
                        while (v.Count < 81)
                        {
                            // Continuing the example, the search after index 4 finds the colon at
                            // 7 and the comma at 12, so Substring(8, 4) gives "True" for v[1].
                            colon = s.IndexOf(':', comma + 1);
                            comma = s.IndexOf(',', comma + 1);
                            // Only the last value has no comma after it; setting comma to the text
                            // length lets it run to the end.
                            if (comma == -1) comma = s.Length;
                            v.Add(s.Substring(colon + 1, comma - colon - 1));
                        }

                        // Only the 81 members listed below are set from the text; any other member
                        // of the new DefectInfo keeps whatever value its construction gives it.
                        DefectInfo di = new DefectInfo();
                        di.id = int.Parse(v[0]);
                        di.enabled = bool.Parse(v[1]);
                        di.regionid = int.Parse(v[2]);
                        di.defectID = int.Parse(v[3]);
                        di.defectClass = v[4];
                        di.modelChannel = int.Parse(v[5]);
                        // Enum.Parse expects the member name that ToString wrote in ConvertTo.
                        di.contrast = Enum.Parse<DefectContrast>(v[6]);
                        di.threshold = int.Parse(v[7]);
                        di.thresholddown = int.Parse(v[8]);
                        di.thresholdup = int.Parse(v[9]);
                        di.area = double.Parse(v[10]);
                        di.areaUp = double.Parse(v[11]);
                        // int.Parse accepts no decimal point, so the slots read with it must hold
                        // whole numbers, while the slots read with double.Parse may hold
                        // fractions.
                        di.areaScalearea = int.Parse(v[12]);
                        di.areaScale = double.Parse(v[13]);
                        di.baseRegion = int.Parse(v[14]);
                        di.areaAddarea = int.Parse(v[15]);
                        di.areaAdd = double.Parse(v[16]);
                        di.num1area = int.Parse(v[17]);
                        di.num1 = int.Parse(v[18]);
                        di.erovalue1 = int.Parse(v[19]);
                        // In the text each logic type is followed by its value, so the types come
                        // from the even indices 20, 22, 24 and 26 and the values from the odd
                        // indices 21 to 27.
                        di.logicType1 = Enum.Parse<LogicType>(v[20]);
                        di.logicType2 = Enum.Parse<LogicType>(v[22]);
                        di.logicType3 = Enum.Parse<LogicType>(v[24]);
                        di.logicType4 = Enum.Parse<LogicType>(v[26]);
                        di.logicvalue1 = int.Parse(v[21]);
                        di.logicvalue2 = int.Parse(v[23]);
                        di.logicvalue3 = int.Parse(v[25]);
                        di.logicvalue4 = int.Parse(v[27]);
                        di.funenable = bool.Parse(v[28]);
                        di.funtype = Enum.Parse<FunType>(v[29]);
                        di.matrixwidth = int.Parse(v[30]);
                        di.matrixheight = int.Parse(v[31]);
                        di.threfun = int.Parse(v[32]);
                        di.widthfun = double.Parse(v[33]);
                        di.heightfun = double.Parse(v[34]);
                        di.areafun = double.Parse(v[35]);
                        di.areafunScalearea = int.Parse(v[36]);
                        di.areafunScale = double.Parse(v[37]);
                        di.areafunAddarea = int.Parse(v[38]);
                        di.areafunAdd = double.Parse(v[39]);
                        di.num2area = int.Parse(v[40]);
                        di.num2 = int.Parse(v[41]);
                        di.erovalue2 = int.Parse(v[42]);
                        di.closevalue = double.Parse(v[43]);
                        di.openvalue = double.Parse(v[44]);
                        // v[45] is the single condition setting between the dynamic block, which
                        // ends at v[44], and the shape filters, which start at v[46].
                        di.Condition = Enum.Parse<ConditionType>(v[45]);
                        // From v[46] to v[75] the shape filters come in threes: an enable flag,
                        // then the lower and upper bound, for roundness, compactness, hole count,
                        // hole area, circularity, convexity, rectangularity, and the length, width
                        // and ratio of the rotated rectangle.
                        di.RoundnessEnable = bool.Parse(v[46]);
                        di.RoundnessDown = double.Parse(v[47]);
                        di.RoundnessUp = double.Parse(v[48]);
                        di.CompactnessEnable = bool.Parse(v[49]);
                        di.CompactnessDown = double.Parse(v[50]);
                        di.CompactnessUp = double.Parse(v[51]);
                        di.HolenumEnable = bool.Parse(v[52]);
                        di.HolenumDown = double.Parse(v[53]);
                        di.HolenumUp = double.Parse(v[54]);
                        di.HoleAreaEnable = bool.Parse(v[55]);
                        di.HoleAreaDown = double.Parse(v[56]);
                        di.HoleAreaUp = double.Parse(v[57]);
                        di.CircularityEnable = bool.Parse(v[58]);
                        di.CircularityDown = double.Parse(v[59]);
                        di.CircularityUp = double.Parse(v[60]);
                        di.ConvextyEnable = bool.Parse(v[61]);
                        di.ConvextyDown = double.Parse(v[62]);
                        di.ConvextyUp = double.Parse(v[63]);
                        di.RectangularityEnable = bool.Parse(v[64]);
                        di.RectangularityDown = double.Parse(v[65]);
                        di.RectangularityUp = double.Parse(v[66]);
                        di.Rect2_len1Enable = bool.Parse(v[67]);
                        di.Rect2_len1Down = double.Parse(v[68]);
                        di.Rect2_len1Up = double.Parse(v[69]);
                        di.Rect2_len2Enable = bool.Parse(v[70]);
                        di.Rect2_len2Down = double.Parse(v[71]);
                        di.Rect2_len2Up = double.Parse(v[72]);
                        di.Rect2_rateEnable = bool.Parse(v[73]);
                        di.Rect2_rateDown = double.Parse(v[74]);
                        di.Rect2_rateUp = double.Parse(v[75]);
                        // The last five values, v[76] to v[80], are the neighbourhood settings:
                        // the enable flag, the offset as a double, two whole-number grey limits
                        // and the display flag.
                        di.NeiberEnabled = bool.Parse(v[76]);
                        di.OffSetValue = double.Parse(v[77]);
                        di.NeiberThreDown = int.Parse(v[78]);
                        di.NeiberThreUp = int.Parse(v[79]);
                        di.ShowNeiber = bool.Parse(v[80]);
                        // The object is returned only after all 81 values have parsed; a failure
                        // at any index discards the partly filled instance.
                        return di;

                    }
                }
                catch (Exception ex)
                {
                    AppLog.Error("无法将“" + (string)value + "”转换为DefectInfo类型。" + ex.ToString());
                }
            }

            // Reached for non-string input, for text without separators, and after a logged parse
            // failure.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
