/*
 * Holds the basic settings for a defect check, laid out for a property grid through the attributes
 * on each member, and turns them to and from one line of text. DefectBaseInfoConverter writes six
 * of the settings as comma-joined label:value pairs and reads such a line back by position into a
 * new DefectBaseInfo. The colour-mix flag and the three channel ratios are not part of that text,
 * so a round trip through the string leaves them at their defaults. A line that cannot be read is
 * logged through AppLog and then passed to the base ExpandableObjectConverter.
 */
using HalconDotNet;
using Sense.Algorithm.Comm;
using Sense.Client.Proto;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// The TypeConverter attribute makes designers use DefectBaseInfoConverter for this type, which
    /// lets the grid expand it and show its one-line summary; the class also inherits from that
    /// converter.
    /// </summary>
    [TypeConverter(typeof(DefectBaseInfoConverter))]
    [DefaultProperty("enabled")]
    [Description("所有缺陷基本参数")]
    [DisplayName("基本信息")]
    public class DefectBaseInfo : DefectBaseInfoConverter
    {
        /// <summary>
        /// The leading 0 in the category name places this group ahead of other categories when the
        /// grid sorts categories by name.
        /// </summary>
        [Category("0基本信息")]
        [Description("启用静态，是否使用绝对灰度方式检测")]
        [DisplayName("启用静态")]
        [Browsable(true)]
        public bool enabled
        {
            get; set;
        }
        [Category("0基本信息")]
        [Description("代表按此算法检出时的缺陷类型")]
        [DisplayName("缺陷类型")]
        [Browsable(true)]
        public int defectID { get; set; }
        /// <summary>
        /// ReadOnly only blocks editing in the grid; ConvertFrom still sets this value from text.
        /// </summary>
        [Category("0基本信息")]
        [Description("代表按此算法检出时的缺陷类型")]
        [DisplayName("缺陷名称")]
        [Browsable(true)]
        [ReadOnly(true)]
        public string defectClass { get; set; }
        [Category("0基本信息")]
        [Description("区域定位使用的精定位模板序号")]
        [DisplayName("模板序号")]
        [Browsable(true)]
        public int modelChannel { get; set; } = 1;
        /// <summary>
        /// Both channel numbers start at 1 and are set separately, so the channel used for checking
        /// can differ from the template's.
        /// </summary>
        [Category("0基本信息")]
        [Description("检测时实际使用的图片通道，可与模板序号不同")]
        [DisplayName("检测通道")]
        public int imgchannel { get; set; } = 1;
        [Category("0基本信息")]
        [Description("如果是彩色图片，则区分颜色空间")]
        [DisplayName("图片空间")]
        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;
        [Category("0基本信息")]
        [Description("通过rgb混合")]
        [DisplayName("是否启用混合颜色空间")]
        public bool isMerge { get; set; } = false;
        /// <summary>
        /// The three ratio defaults add up to 0.99, not 1.0; none of the ratios, nor isMerge,
        /// appears in the text that ConvertTo writes.
        /// </summary>
        [Category("0基本信息")]
        [Description("启用混合颜色空间后，红色通道比例")]
        [DisplayName("红色通道比例")]
        public double rScale { get; set; } = 0.33;
        [Category("0基本信息")]
        [Description("启用混合颜色空间后，绿色通道比例")]
        [DisplayName("绿色通道比例")]
        public double gScale { get; set; } = 0.33;
        [Category("0基本信息")]
        [Description("启用混合颜色空间后，蓝色通道比例")]
        [DisplayName("蓝色通道比例")]
        public double bScale { get; set; } = 0.33;
    }

    public class DefectBaseInfoConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Besides DefectBaseInfo itself, string output is left to the base converter's answer.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
        {
            if (destinationType == typeof(DefectBaseInfo))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override object? ConvertTo(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, object? value, Type? destinationType)
        {
            // String output for a DefectBaseInfo is handled, and a DefectBaseInfo asked for as a
            // DefectBaseInfo is returned as it is. Other requests go to the base converter.
            if (destinationType == typeof(string) && value is DefectBaseInfo)
            {
                DefectBaseInfo di = (DefectBaseInfo)value;

                return
                        "启用:" + di.enabled.ToString() + "," +
                        "缺陷类型:" + di.defectID.ToString() + "," +
                        "缺陷名称:" + di.defectClass + "," +
                        "模板序号:" + di.modelChannel.ToString() + "," +
                        "检测通道:" + di.imgchannel.ToString() + "," +
                        "图片空间:" + di.imgSpace.ToString();
            }
            // A DefectBaseInfo asked for as its own type is returned as the same instance, not
            // copied.
            if (destinationType == typeof(DefectBaseInfo) && value is DefectBaseInfo)
                return value;

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Collects six values by position, 0 to 5, from the text between each ':' and the
        /// following ',' (or the end of the text for the last one). The labels themselves are
        /// ignored.
        /// </summary>
        public override object? ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Parsing uses the current culture through bool.Parse, int.Parse and Enum.Parse; the
            // culture argument is not used for these values.
            if (value is string)
            {
                try
                {
                    string s = (string)value;
                    int colon = s.IndexOf(':');
                    int comma = s.IndexOf(',');
                    if (colon != -1 && comma != -1)
                    {
                        List<string> v = new List<string>();
                        // Example: for "启用:True,缺陷类型:3,缺陷名称:dot,模板序号:1,检测通道:1,图片空间:原始" the first
                        // colon and comma enclose "True", which becomes v[0].
                        v.Add(s.Substring(colon + 1, comma - colon - 1));
                        // If fewer than six pairs are present, IndexOf or Substring throws. The
                        // exception is caught, logged and passed on to the base converter.
                        while (v.Count < 6)
                        {
                            colon = s.IndexOf(':', comma + 1);
                            comma = s.IndexOf(',', comma + 1);
                            // The sixth value has no comma after it, so it runs to the end of the
                            // text; for the example above v[5] is "原始". If the text holds more
                            // pairs, everything after the sixth value's comma is ignored.
                            if (comma == -1) comma = s.Length;
                            v.Add(s.Substring(colon + 1, comma - colon - 1));
                        }

                        // Only the six values are set; isMerge, rScale, gScale and bScale keep
                        // their defaults.
                        DefectBaseInfo di = new DefectBaseInfo();

                        di.enabled = bool.Parse(v[0]);
                        di.defectID = int.Parse(v[1]);
                        di.defectClass = v[2];
                        di.modelChannel = int.Parse(v[3]);
                        di.imgchannel = int.Parse(v[4]);
                        di.defectID = int.Parse(v[1]);
                        // Enum.Parse reads back the member name that ToString wrote, such as 原始.
                        di.imgSpace = Enum.Parse<ImageSpace>(v[5]);
                        return di;

                    }
                }
                catch (Exception ex)
                {
                    AppLog.Error("无法将“" + (string)value + "”转换为DefectInfo类型。" + ex.ToString());
                }
            }

            // Reached for non-string input, for text with no ':' or no ',', and after a logged
            // failure.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
