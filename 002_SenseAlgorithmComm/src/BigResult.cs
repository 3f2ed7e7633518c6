using System.Collections.Generic;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// Holds the results for many fields of view at once, one SmallResult per tile. The list starts
    /// empty and is never null.
    /// </summary>
    public class BigResult
    {

        /// <summary>
        /// 一大块 SmallResult 图像检测结果
        /// </summary>
        public List<SmallResult> SmallLst { get; set; } = new List<SmallResult>();
    }


    /// <summary>
    /// 一个视野的算法结果封装
    /// </summary>
    public class SmallResult
    {
        /// <summary>
        /// 视野行号
        /// </summary>
        public double Row { get; set; }

        /// <summary>
        /// 视野列号
        /// </summary>
        public double Column { get; set; }

        /// <summary>
        /// 算法集处理时需要产生的结果
        /// </summary>
        public List<int> ChannelResult { get; set; } = new List<int>();

        /// <summary>
        /// 多通道大图文件名列表
        /// </summary>
        public List<string> FileNames { get; set; } = new List<string>();

        /// <summary>
        /// 一个视野的的缺陷检测结果集
        /// </summary>
        public List<RegionDetectResult> Defects { get; set; } = new List<RegionDetectResult>();
        /// <summary>
        /// Each inner list holds the AI re-check detections for one group; the grouping is not tied
        /// to Defects by index, so never pair the two lists by position. This is a field, not a
        /// property, so serializers that only read properties will skip it.
        /// </summary>
        public List<List<RegionDetectResult>> AiObjDetects = new List<List<RegionDetectResult>>();
        /// <summary>
        /// Axis-aligned boxes with integer corners, unlike Defects, which keep four free corner
        /// points and an angle. This is a public field, like AiObjDetects.
        /// </summary>
        public List<DefectResult> DefectResults = new List<DefectResult>();

        /// <summary>
        /// 芯片定位结果
        /// </summary>
        public List<ChipLocationResult> ChipLocations { get; set; } = new List<ChipLocationResult>();

        /// <summary>
        /// 缺陷 ID 列表
        /// </summary>
        public List<int> DefectIDs { get; set; } = new List<int>();
    }

    /// <summary>
    /// 芯片定位结果
    /// </summary>
    public class ChipLocationResult
    {
        /// <summary>
        /// 芯片 定位纠偏 行
        /// </summary>
        public double RowOff { get; set; }

        /// <summary>
        /// 芯片 定位纠偏 列
        /// </summary>
        public double ColumnOff { get; set; }

        /// <summary>
        /// 芯片 定位角度
        /// </summary>
        public double Angle { get; set; }

        /// <summary>
        /// 芯片 定位 长度
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// 芯片 定位 宽度
        /// </summary>
        public double Width { get; set; }
    }
    /// <summary>
    /// 缺陷
    /// </summary>
    public class DefectResult
    {
        /// <summary>
        /// 缺陷左上角行坐标
        /// </summary>
        public int Row1 { get; set; }
        /// <summary>
        /// 缺陷左上角列坐标
        /// </summary>
        public int Column1 { get; set; }
        /// <summary>
        /// 缺陷右下角行坐标
        /// </summary>
        public int Row2 { get; set; }
        /// <summary>
        /// 缺陷右下角列坐标
        /// </summary>
        public int Column2 { get; set; }
        /// <summary>
        /// 图像通道
        /// </summary>
        public int ImgChannel { get; set; }


    }
    /// <summary>
    /// 缺陷检测结果
    /// </summary>
    public class RegionDetectResult
    {
        /// <summary>
        /// 是否被筛选使能
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// 是否需要二次确认
        /// </summary>
        public bool NeedAI { get; set; }

        /// <summary>
        /// 这个缺陷区域在 第几个 Defect 的ROI 中
        /// </summary>
        public int ModelID { get; set; }
        /// <summary>
        /// 角度
        /// </summary>
        public double Angle { get; set; }

        /// <summary>
        /// 缺陷 ID
        /// </summary>
        public int DefectID { get; set; }

        /// <summary>
        /// 这个缺陷区域的点集
        /// </summary>
        public HPoint Point1 { get; set; } = new HPoint();

        /// <summary>
        /// Together with Point1, Point3 and Point4 this gives the four corners of a region that may
        /// be rotated by Angle. All four start as new points at the origin, so an unset corner
        /// reads as (0, 0) and never as null.
        /// </summary>
        public HPoint Point2 { get; set; } = new HPoint();

        public HPoint Point3 { get; set; } = new HPoint();

        public HPoint Point4 { get; set; } = new HPoint();

        /// <summary>
        /// 这个缺陷是在哪些通道检测出来的，一个缺陷可能会在多个通道都检测出来
        /// </summary>
        public List<int> ChannelIDs { get; set; } = new List<int>();


    }
    /// <summary>
    /// 点位信息
    /// </summary>
    public class HPoint
    {
        /// <summary>
        /// X 坐标
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Y 坐标
        /// </summary>
        public double Y { get; set; }
    }

    /// <summary>
    /// Pairs a model pose with the pose where it was matched, so a position can be moved from model
    /// coordinates to match coordinates. Its members are public fields rather than properties.
    /// </summary>
    public class TransInfo
    {
        public double ModelRow;
        public double ModelCol;
        public double ModelAngle;
        public double MatchRow;
        public double MatchCol;
        public double MatchAngle;
    }

}
