/*
 * Groups lower and upper threshold values for seven colour channels as plain double properties,
 * all shown under one property-grid category. The channels are red, green, blue, hue, saturation,
 * value and one custom channel. The class has no methods or checks; the values are only stored and
 * read.
 */
using System.ComponentModel;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// Each channel has a threDown/threUp pair, and every pair defaults to 50 and 100, so a new
    /// instance describes the band from 50 to 100 on every channel. Nothing here keeps a lower
    /// bound at or below its upper one or limits the range, so setting threDownR to 120 while
    /// threUpR stays at 100 is accepted as it is. Unlike the detection-info classes beside it, this
    /// type carries no TypeConverter attribute.
    /// </summary>
    public class ColorPlus
    {
        /// <summary>
        /// 红色空间阈值下限
        /// </summary>
        [Category("基本信息")]
        [Description("红色空间灰度下限")]
        [DisplayName("红色空间灰度下限")]
        public double threDownR { get; set; } = 50;

        /// <summary>
        /// 红色空间阈值上限
        /// </summary>
        [Category("基本信息")]
        [Description("红色空间灰度下限")]
        [DisplayName("红色空间灰度下限")]
        public double threUpR { get; set; } = 100;

        /// <summary>
        /// 绿色空间阈值下限
        /// </summary>
        [Category("基本信息")]
        [Description("绿色空间灰度下限")]
        [DisplayName("绿色空间灰度下限")]
        public double threDownG { get; set; } = 50;

        /// <summary>
        /// 绿色空间阈值上限
        /// </summary>
        [Category("基本信息")]
        [Description("绿色空间灰度下限")]
        [DisplayName("绿色空间灰度下限")]
        public double threUpG { get; set; } = 100;

        /// <summary>
        /// 蓝色空间阈值下限
        /// </summary>
        [Category("基本信息")]
        [Description("蓝色空间灰度下限")]
        [DisplayName("蓝色空间灰度下限")]
        public double threDownB { get; set; } = 50;

        /// <summary>
        /// 蓝色空间阈值上限
        /// </summary>
        [Category("基本信息")]
        [Description("蓝色空间灰度下限")]
        [DisplayName("蓝色空间灰度下限")]
        public double threUpB { get; set; } = 100;

        /// <summary>
        /// 色调空间阈值下限
        /// </summary>
        [Category("基本信息")]
        [Description("色调空间灰度下限")]
        [DisplayName("色调空间灰度下限")]
        public double threDownH { get; set; } = 50;

        /// <summary>
        /// 色调空间阈值上限
        /// </summary>
        [Category("基本信息")]
        [Description("色调空间灰度下限")]
        [DisplayName("色调空间灰度下限")]
        public double threUpH { get; set; } = 100;

        /// <summary>
        /// 饱和度空间阈值下限
        /// </summary>
        [Category("基本信息")]
        [Description("饱和度空间灰度下限")]
        [DisplayName("饱和度空间灰度下限")]
        public double threDownS { get; set; } = 50;

        /// <summary>
        /// 饱和度空间阈值上限
        /// </summary>
        [Category("基本信息")]
        [Description("饱和度空间灰度下限")]
        [DisplayName("饱和度空间灰度下限")]
        public double threUpS { get; set; } = 100;

        /// <summary>
        /// 明度空间阈值下限
        /// </summary>
        [Category("基本信息")]
        [Description("明度空间灰度下限")]
        [DisplayName("明度空间灰度下限")]
        public double threDownV { get; set; } = 50;

        /// <summary>
        /// 明度空间阈值上限
        /// </summary>
        [Category("基本信息")]
        [Description("明度空间灰度下限")]
        [DisplayName("明度空间灰度下限")]
        public double threUpV { get; set; } = 100;


        /// <summary>
        /// 自定义空间阈值下限
        /// </summary>
        [Category("基本信息")]
        [Description("自定义空间灰度下限")]
        [DisplayName("自定义空间灰度下限")]
        public double threDownCustom { get; set; } = 50;

        /// <summary>
        /// 自定义空间阈值上限
        /// </summary>
        [Category("基本信息")]
        [Description("自定义空间灰度下限")]
        [DisplayName("自定义空间灰度下限")]
        public double threUpCustom { get; set; } = 100;
    }
}
