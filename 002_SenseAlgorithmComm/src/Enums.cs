/*
 * Groups the named option sets used across the algorithm communication layer, some named in
 * Chinese and some in English. None carries the Flags attribute, so each value is a single choice.
 * All of them except InspectPos take default numbering from zero in declaration order.
 */
namespace Sense.Algorithm.Comm
{
    public enum SortType
    {
        行,
        列
    }
    public enum FunType
    {
        Mean, Median, Gray, Standard, Average
    }

    public enum SelectType
    {
        第一个,
        最后一个,
    }
    public enum MeaShapeType
    {
        圆直径, 平行边距离, 矩形长, 矩形宽, 直线角度, 圆心距
    }
    public enum ConditionType
    {
        满足任意一个,
        满足所有,
        关闭,
    }
    public enum SaveNGType
    {
        区分Title工位缺陷类别,
        区分Title,
        区分工位缺陷类别,
        区分工位,
        区分Title工位缺陷名称,
        区分Title工位缺陷拼音名称,

        /// <summary>
        /// The blank line above does not affect numbering, so this member has the value 6.
        /// </summary>
        区分Title光颜色,
    }

    public enum SaveNGMode
    {
        channel123, channelabc, titleBigindex123, titleBigindexabc, titleBigindexPosReverse
    }
    public enum GroupType
    {
        不作处理, 作为去除区域, 去除其他
    }
    public enum InspectType
    {
        普通瑕疵, 特殊瑕疵
    }
    public enum EdgeDir
    {
        水平, 垂直
    }
    public enum EdgePolarity
    {
        白到黑, 黑到白
    }
    public enum TrigMode
    {
        Continue, Inspect, Software
    }
    public enum LogicType
    {
        不启用, 暗, 亮, 相等
    }
    public enum CamType
    {
        Basler, Mvs, Viewer
    }
    public enum DefectContrast
    {
        暗瑕疵,亮瑕疵
    }

    public enum RegionType
    {
        无角度矩形,有角度矩形
    }

    public enum InspectPos
    {
        /// <summary>
        /// Numbering starts at 1 here, so Pos5 equals 5 and casting zero to InspectPos gives no
        /// named member.
        /// </summary>
        Pos1=1,
        Pos2,
        Pos3,
        Pos4,
        Pos5
    }

    public enum ThresholdType
    {
        普通, 循环,颜色RGB,颜色HSV,颜色Plus
    }
    public enum ImageSpace
    {
     原始, 灰度, 红, 绿, 蓝, 色调H, 饱和度S, 明度V
    }

    public enum RegionSegType
    {
        固定区域,阈值动态分割,形变动态分割
    }
}
