/*
 * Holds one multi-space comparison setting: a mode, the image space it runs on and an int value.
 */
using System.ComponentModel;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// A new instance starts with logicType set to LogicType.不启用, imageSpace set to ImageSpace.灰度
    /// and logicvalue set to 5.
    /// </summary>
    public class SpaceLogic
    {
        /// <summary>
        /// 空间运算的模式
        /// </summary>
        [Category("2静态方法")]
        [Description("多空间判断")]
        [DisplayName("启用模式")]
        [Browsable(true)]
        public LogicType logicType { get; set; } = LogicType.不启用;
        /// <summary>
        /// 运算的通道类型
        /// </summary>
        [Category("2静态方法")]
        [Description("多空间判断，不可为原始")]
        [DisplayName("空间通道")]
        [Browsable(true)]
        public ImageSpace imageSpace { get; set; } = ImageSpace.灰度;
        /// <summary>
        /// 运算值
        /// </summary>
        [Category("2静态方法")]
        [Description("多通道判断")]
        [DisplayName("通道1差异值")]
        [Browsable(true)]
        public int logicvalue { get; set; } = 5;
    }
}
