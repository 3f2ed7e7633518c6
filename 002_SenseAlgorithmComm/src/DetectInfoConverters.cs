/*
 * Provides three property-grid converters, each turning one detection settings object into a
 * single summary line of labels and values; the ExpandableObjectConverter base lets the grid open
 * the object into its own properties. Each converter follows the same two steps: CanConvertTo
 * claims string, then ConvertTo builds the line for a value of its own type and hands everything
 * else to the base. None defines ConvertFrom, so the line is for display only and edits go through
 * the expanded properties.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// Shows an OffsetDetectInfo in a property grid as one "label:value,label:value" line, in the
    /// style of DefectInfoConverter, and expands it into its properties.
    /// </summary>
    public class OffsetDetectInfoConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Returns true for string whatever the context, so the grid always asks ConvertTo for the
        /// summary line; other targets are left to the base class.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
        {
            if (destinationType == typeof(string))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
        {
            // The is test fails for null and for objects of another type, which then go to the
            // base converter instead of being cast.
            if (destinationType == typeof(string) && value is OffsetDetectInfo)
            {
                OffsetDetectInfo di = (OffsetDetectInfo)value;
                // The twelve fields appear in a fixed order joined by commas, each after its label
                // and a colon. Values are formatted by their parameterless ToString, so the
                // culture argument is not applied, and a null defectClass leaves its label empty.
                return "启用:" + di.enabled.ToString() + "," +
                        "缺陷类型:" + di.defectID.ToString() + "," +
                        "缺陷名称:" + di.defectClass + "," +
                        "模板序号:" + di.modelChannel.ToString() + "," +
                        "旋转下限:" + di.minAngle.ToString() + "," +
                        "旋转上限:" + di.maxAngle.ToString() + "," +
                        "偏移下限:" + di.minDist.ToString() + "," +
                        "偏移上限:" + di.maxDist.ToString() + "," +
                        "未匹配缺陷类型:" + di.noMatchId.ToString() + "," +
                        "焊线检测间隔:" + di.lineSegLength.ToString() + "," +
                        "分段检测宽度:" + di.lineWidth.ToString() + "," +
                        "最大缺失个数:" + di.checkNumber.ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Shows a LinesDetectInfo in a property grid as one "label:value,label:value" line, in the
    /// style of DefectInfoConverter, and expands it into its properties.
    /// </summary>
    public class LinesDetectInfoConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
        {
            if (destinationType == typeof(string))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is LinesDetectInfo)
            {
                LinesDetectInfo di = (LinesDetectInfo)value;
                // Uses the same label-and-comma layout as the offset converter, here with thirteen
                // fields. A property added to LinesDetectInfo does not show in this line until it
                // is appended here.
                return "启用:" + di.enabled.ToString() + "," +
                        "缺陷类型:" + di.defectID.ToString() + "," +
                        "缺陷名称:" + di.defectClass + "," +
                        "模板序号:" + di.modelChannel.ToString() + "," +
                        "缺陷对比:" + di.contrast.ToString() + "," +
                        "关联检测焊线:" + di.connectOther.ToString() + "," +
                        "最大面积:" + di.maxArea.ToString() + "," +
                        "最小面积:" + di.minArea.ToString() + "," +
                        "阈值参数:" + di.thre.ToString() + "," +
                        "开运算:" + di.openSize.ToString() + "," +
                        "焊线检测间隔:" + di.lineSegLength.ToString() + "," +
                        "分段检测宽度:" + di.lineWidth.ToString() + "," +
                        "最大缺失个数:" + di.checkNumber.ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Shows an AiDetectInfo in a property grid as one "label:value,label:value" line, in the
    /// style of DefectInfoConverter, and expands it into its properties. The light channels are
    /// joined with '/', so they stay one value.
    /// </summary>
    public class AiDetectInfoConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
        {
            if (destinationType == typeof(string))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is AiDetectInfo)
            {
                AiDetectInfo di = (AiDetectInfo)value;
                // Only five fields are shown. A null LightID writes nothing after its label
                // instead of failing in string.Join.
                return "启用:" + di.enabled.ToString() + "," +
                        "模板序号:" + di.modelChannel.ToString() + "," +
                        "模型id:" + di.modelID.ToString() + "," +
                        "ng序号:" + di.defectID.ToString() + "," +
                        "光源通道:" + (di.LightID == null ? "" : string.Join("/", di.LightID));
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
