namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// One NG level found in a field of view, with the defect that gave it.
    /// </summary>
    public class DefectLevelInfo
    {
        public int Index { get; }
        public int DefectID { get; }
        public int LevelID { get; }
        public int ImgChannel { get; }
        public int ReportID { get; }
        public int Count { get; }

        public DefectLevelInfo(int index, int defectID, int levelID, int imgChannel, int reportID, int count)
        {
            Index = index;
            DefectID = defectID;
            LevelID = levelID;
            ImgChannel = imgChannel;
            ReportID = reportID;
            Count = count;
        }
    }
}
