/*
 * Holds the settings of one inspection position as plain settable properties with no logic.
 * ProductInfo both inherits these members and keeps a list of them, and GetPos picks one by id.
 * Program then reads ChannelCount and MulRegions to load one shape model and one list of region
 * files per channel.
 */
using System.Collections.Generic;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// The settings of one inspection position (Pos1..Pos5) of a product: image sizes, model and
    /// match parameters per channel, and the regions checked per channel. Lists start empty (XML
    /// loading appends to them) and are padded to ChannelCount by AppCfg.
    /// </summary>
    public class PositionInfo
    {
        /// <summary>
        /// ProductInfo.GetPos matches this against the position number ((int)InspectPos), the same
        /// number that keys ParamFile's dictionaries; two positions with the same id would leave
        /// the later one unreachable, since List.Find returns the first match.
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// Program loops k from 0 to ChannelCount - 1, reading model_k.shm and indexing
        /// MulRegions[k], so MulRegions must hold at least ChannelCount lists before that loop runs
        /// or the indexing throws.
        /// </summary>
        public int ChannelCount { get; set; }
        public int ImageChannelCount { get; set; }
        public bool UseAI { get; set; }
        /// <summary>
        /// Starts as "byte" rather than null, so this value stays unless loading sets another.
        /// </summary>
        public string ImageType { get; set; } = "byte";
        public bool GrayEnable { get; set; }
        public bool MergeChannel { get; set; }
        public int match_threshold { get; set; }
        public int angle_min { get; set; }
        public int angle_max { get; set; }
        public int strong_thresh { get; set; }
        public int ShmSize { get; set; }
        public double RectOffRow { get; set; }
        public double RectOffCol { get; set; }
        public double ResizeRate { get; set; }
        /// <summary>
        /// This is the only int here with a non-zero default; every other int starts at 0 until
        /// loading sets it.
        /// </summary>
        public int model_channel { get; set; } = 1;
        public bool mul_model_channel { get; set; }
        public int DistanceX { get; set; }
        public int DistanceY { get; set; }
        public int WaferWidth { get; set; }
        public int WaferHeight { get; set; }
        public int WaferSBWidthDown { get; set; }
        public int WaferSBHeightDown { get; set; }
        public int CropWidth { get; set; }
        public int CropHeight { get; set; }
        public int ShmWidth { get; set; }
        public int ShmHeight { get; set; }
        public int OverlapWidth { get; set; }
        public int OverlapHeight { get; set; }
        public int ScanRows { get; set; }
        public int ScanCols { get; set; }
        public int ScanCount { get; set; }
        public bool SBDisJudge { get; set; }
        public int PreThre1 { get; set; }
        public int PreThre2 { get; set; }
        public bool SBEnabled { get; set; }
        public double SBDisX { get; set; }
        public double SBDisY { get; set; }
        public double DisRate { get; set; }
        public double ModelZoomSize { get; set; }
        public double ModelZoomScore { get; set; }
        public int MatchType { get; set; }
        public int ChipCount { get; set; }
        public bool IsReduceSave { get; set; }
        public List<double> RegionModelRows { get; set; } = new List<double>();
        public List<double> RegionModelCols { get; set; } = new List<double>();
        public List<double> RegionModelAngles { get; set; } = new List<double>();
        public List<double> ModelRows { get; set; } = new List<double>();
        public List<double> ModelCols { get; set; } = new List<double>();
        public List<double> ModelAngles { get; set; } = new List<double>();
        public List<double> SerchScores { get; set; } = new List<double>();
        public List<bool> LightModelEnables { get; set; } = new List<bool>();
        public List<DefectClass> AINGClasses { get; set; } = new List<DefectClass>();
        public List<RegionInfo> Regions { get; set; } = new List<RegionInfo>();
        /// <summary>
        /// Indexed by channel, then by region. Program reads region_k_j.tif for each j below
        /// MulRegions[k].Count, so the number of entries per channel decides how many region files
        /// are loaded and their order in ParamFile.Regions; with 2 entries for channel 0 it reads
        /// region_0_0.tif and region_0_1.tif.
        /// </summary>
        public List<List<RegionInfo>> MulRegions { get; set; } = new List<List<RegionInfo>>();
        public List<List<ChipRegionInfo>> MulChipRegions { get; set; } = new List<List<ChipRegionInfo>>();
        /// <summary>
        /// These three start as default MatchInfo objects, with zero angles, score and levels, so
        /// they are non-null from construction even before loading fills them.
        /// </summary>
        public MatchInfo RotateMatch { get; set; } = new MatchInfo();
        public MatchInfo RoughMatch { get; set; } = new MatchInfo();
        public MatchInfo MarkMatch { get; set; } = new MatchInfo();
        public List<MatchInfo> MarkMatchs { get; set; } = new List<MatchInfo>();
        public List<MatchInfo> FineMatchs { get; set; } = new List<MatchInfo>();
        public List<MatchInfo> ChipMatchs { get; set; } = new List<MatchInfo>();
    }
}
