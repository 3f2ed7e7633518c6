/*
 * Extends DefectBaseInfo with the limits for an offset check: a rotation-angle window, an offset
 * window, and the defect id reported when nothing matches. It also carries the same three segment
 * settings that LinesDetectInfo has. OffsetDetectInfoConverter is attached as its type converter.
 */
using System.ComponentModel;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// Every property defaults to 0. minDist is an int but maxDist is a double, so only the upper
    /// offset limit can hold a fractional value such as 2.5, while both angle limits are whole
    /// numbers. The three segment properties repeat LinesDetectInfo's names and texts but are
    /// declared separately, so a change in one class does not carry over to the other.
    /// </summary>
    [TypeConverter(typeof(OffsetDetectInfoConverter))]
    public class OffsetDetectInfo:DefectBaseInfo
    {

        /// <summary>
        /// 可接受的旋转角度下限
        /// </summary>
        [Category("参数信息")]
        [Description("可接受的旋转角度下限")]
        [DisplayName("旋转下限")]
        public int minAngle { get; set; } = 0;

        /// <summary>
        /// 可接受的旋转角度上限
        /// </summary>
        [Category("参数信息")]
        [Description("可接受的旋转角度上限")]
        [DisplayName("旋转上限")]
        public int maxAngle { get; set; } = 0;

        /// <summary>
        /// 可接受的偏移下限
        /// </summary>
        [Category("参数信息")]
        [Description("可接受的偏移下限")]
        [DisplayName("偏移下限")]
        public int minDist { get; set; } = 0;

        /// <summary>
        /// 可接受的偏移上限
        /// </summary>
        [Category("参数信息")]
        [Description("可接受的偏移上限")]
        [DisplayName("偏移上限")]
        public double maxDist { get; set; } = 0;

        /// <summary>
        /// 未匹配时的缺陷id，区分固错和偏移
        /// </summary>
        [Category("参数信息")]
        [Description("未匹配时的缺陷id，区分固错和偏移")]
        [DisplayName("未匹配缺陷类型")]
        public int noMatchId { get; set; } = 0;


        /// <summary>
        /// 焊线检测中分段检测的分段长度（像素值）
        /// </summary>
        [Category("参数信息")]
        [Description("焊线检测中分段检测的分段长度（像素值）")]
        [DisplayName("焊线检测间隔")]
        public int lineSegLength { get; set; } = 0;

        /// <summary>
        /// 分段检测卡尺的宽度大小
        /// </summary>
        [Category("参数信息")]
        [Description("分段检测卡尺的宽度大小")]
        [DisplayName("分段检测宽度")]
        public int lineWidth { get; set; } = 0;

        /// <summary>
        /// 允许分段检测的最大缺失个数（涉及精度和稳定性）
        /// </summary>
        [Category("参数信息")]
        [Description("允许分段检测的最大缺失个数（涉及精度和稳定性）")]
        [DisplayName("最大缺失个数")]
        public int checkNumber { get; set; } = 0;


    }
}
