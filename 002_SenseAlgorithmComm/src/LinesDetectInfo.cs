/*
 * Extends DefectBaseInfo with the parameters that set up a line check in a property grid. These
 * are the defect's contrast, whether linked regions are checked as well, an area window, a
 * threshold, an opening size, and settings for segment length, segment width and the allowed count
 * of missing segments. LinesDetectInfoConverter is attached as its type converter.
 */
using System.ComponentModel;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// contrast has no initializer, so it starts as default(DefectContrast), the enum value 0.
    /// Every other property starts at 0 or false. Category strings are matched as exact text, so
    /// "1基本信息", "01、基本信息" and "参数信息" form three separate groups in the grid.
    /// </summary>
    [TypeConverter(typeof(LinesDetectInfoConverter))]
    public class LinesDetectInfo : DefectBaseInfo
    {

        /// <summary>
        /// 要检测的的缺陷亮暗
        /// </summary>
        [Category("1基本信息")]
        [Description("要检测的缺陷是暗或亮")]
        [DisplayName("缺陷对比")]
        [Browsable(true)]
        public DefectContrast contrast { get; set; }


        /// <summary>
        /// 关联检测相关的焊线缺陷区域
        /// </summary>
        [Category("01、基本信息")]
        [Description("是否关联区域并检测焊线")]
        [DisplayName("关联检测焊线")]
        [Browsable(true)]
        public bool connectOther { get; set; } = false;

        /// <summary>
        /// 检测到焊线的最大面积
        /// </summary>
        [Category("参数信息")]
        [Description("检测到焊线的最大面积")]
        [DisplayName("最大面积")]
        public int maxArea { get; set; } = 0;

        /// <summary>
        /// 检测到焊线的最小面积
        /// </summary>
        [Category("参数信息")]
        [Description("检测到焊线的最小面积")]
        [DisplayName("最小面积")]
        public int minArea { get; set; } = 0;

        /// <summary>
        /// 中间阈值，配合明暗瑕疵选择
        /// </summary>
        [Category("参数信息")]
        [Description("中间阈值，配合亮暗瑕疵选择")]
        [DisplayName("阈值参数")]
        public int thre { get; set; } = 0;

        /// <summary>
        /// 排除噪点干扰,开运算比例系数
        /// </summary>
        [Category("参数信息")]
        [Description("排除噪点干扰")]
        [DisplayName("开运算")]
        public double openSize { get; set; } = 0;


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
