/*
 * Declares an empty SortClass and SortValue, a mutable set of integer grid positions and counts,
 * assigned through plain get/set properties with no checks.
 */
namespace Sense.Algorithm.Chip
{
    public class SortClass
    {
       
        public SortClass()
        {
            
        }
    }
    public class SortValue
    {
        /// <summary>
        /// All backing fields start at zero, so any value not assigned reads as zero.
        /// </summary>
        private int _FRI, _FCI, _CSI, _Repeat,_Row,_Column;
        private int _labelX, _labelY,_frameIndex;
        public int LabelX{ get=>_labelX; set=>_labelX = value; }
        public int LabelY { get => _labelY; set => _labelY = value; }
        public int FrameIndex { get => _frameIndex; set => _frameIndex = value; }
        //frame行索引
        public int FRI { get => _FRI; set =>_FRI = value; }
        //frame列索引
        public int FCI { get => _FCI; set => _FCI = value; }
        //cell列索引
        public int CSI { get => _CSI; set => _CSI = value; }
        //不良重复次数
        public int Repeat { get => _Repeat; set => _Repeat = value; }
        //cell行数
        public int Row { get => _Row; set => _Row = value; }
        //cell列数
        public int Column { get => _Column; set => _Column = value; }
        /// <summary>
        /// Sets only five values and leaves Repeat, LabelX, LabelY and FrameIndex at zero; for
        /// example, new SortValue(1, 2, 3, 4, 5) gives FRI 1, FCI 2, CSI 3, Row 4, Column 5.
        /// </summary>
        public SortValue(int frameRowIndex,int frameColumnIndex,int chipSetIndex,int row,int column)
        {
            FRI = frameRowIndex; 
            FCI = frameColumnIndex; 
            CSI = chipSetIndex; 
            Row = row; 
            Column = column;
        }
        /// <summary>
        /// Leaves every value at zero for callers to fill in through the setters.
        /// </summary>
        public SortValue()
        {
        }
    }
}
