/*
 * Holds the settings for AI detection that a property grid edits: an on/off switch, a channel
 * index, a model id, an outgoing defect id and a list of light channels. Every value starts as
 * false, zero or an empty list.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// The TypeConverter attribute makes the component model use AiDetectInfoConverter for this
    /// type. LightID gets a new empty list in each new instance, so two fresh objects do not start
    /// out sharing one list.
    /// </summary>
    [TypeConverter(typeof(AiDetectInfoConverter))]
    public class AiDetectInfo
    {

        /// <summary>
        /// 是否启用Ai检测
        /// </summary>
        [Category("参数信息")]
        [Description("是否启用ai检测")]
        [DisplayName("启用")]
        [Browsable(true)]
        public bool enabled { get; set; } = false;



        /// <summary>
        /// 用于定位的通道序号
        /// </summary>
        [Category("参数信息")]
        [Description("用于定位的通道序号")]
        [DisplayName("模板序号")]
        public int modelChannel { get; set; } = 0;

        /// <summary>
        /// ai模型id
        /// </summary>
        [Category("参数信息")]
        [Description("AI检测所选模型")]
        [DisplayName("模型id")]
        public int modelID { get; set; } = 0;

        /// <summary>
        /// 传出的defectID
        /// </summary>
        [Category("参数信息")]
        [Description("传出的DefectID,方便软件无ai复判存图")]
        [DisplayName("ng序号")]
        public int defectID { get; set; } = 0;

        /// <summary>
        /// 检测时的光源通道
        /// </summary>
        [Category("参数信息")]
        [Description("光源通道，可多选")]
        [DisplayName("光源通道")]
        [Browsable(true)]
        public List<int> LightID { get; set; } = new List<int>();



    }
}
