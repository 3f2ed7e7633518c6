/*
 * Carries the data of one patch: Program fills in only its rough-match pose, score and grid place,
 * and the worker then adds the regions, results and NG levels that the host reads back in
 * SmallMapDone. It also owns the HALCON objects made for it. SortDefectLevel orders the NG levels.
 * Dispose walks every list and nested dictionary, freeing each contour and region before emptying
 * the lists, so a second call finds nothing left to free.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// One field of view (one chip position) of a row: its match pose, grid place, the regions and
    /// results of its checks, and its NG levels. The HALCON objects it holds are released by
    /// Dispose.
    /// </summary>
    public class SmallInfo : SmallResult, IDisposable
    {
        public double Angle { get; set; }
        public double Score { get; set; }
        public bool IsRepeat { get; set; }
        public List<HXLDCont> hMatchContours { get; set; } = new List<HXLDCont>();
        public List<HXLDCont> hChipMatchContours { get; set; } = new List<HXLDCont>();
        public List<List<HRegion>> RegionTrans { get; set; } = new List<List<HRegion>>();
        public List<List<HRegion>> RegionTransEro { get; set; } = new List<List<HRegion>>();
        public List<Dictionary<int, List<bool>>> RegionResult { get; set; } = new List<Dictionary<int, List<bool>>>();
        public List<Dictionary<int, List<List<PreFlawInfo>>>> PreFlaws { get; set; } = new List<Dictionary<int, List<List<PreFlawInfo>>>>();
        public double ProcTime { get; set; }
        public int defectID { get; set; }
        public DefectData defectData { get; set; }
        public List<DefectLevelInfo> AllDefectLevel { get; set; } = new List<DefectLevelInfo>();
        public List<FlawInfo> Flaws { get; set; } = new List<FlawInfo>();
        /// <summary>
        /// Program sets X to the patch's 1-based place in its row, counted left to right by column;
        /// the first patch gets 1.
        /// </summary>
        public int X { get; set; }
        public int Y { get; set; }
        public int RegionX { get; set; }
        public int RegionY { get; set; }
        public bool IsFill { get; set; }
        public double RowTrans { get; set; }
        public double ColumnTrans { get; set; }

        /// <summary>
        /// Orders AllDefectLevel by LevelID, lowest first.
        /// </summary>
        public void SortDefectLevel()
        {
            // List.Sort is not stable, so entries with equal LevelID may swap their relative
            // order.
            AllDefectLevel.Sort((a, b) => a.LevelID.CompareTo(b.LevelID));
        }

        /// <summary>
        /// RegionResult, AllDefectLevel and the value properties are left untouched; only members
        /// holding HALCON objects are freed and cleared.
        /// </summary>
        public void Dispose()
        {
            // Each element is null-checked, so a list holding null entries is skipped over rather
            // than throwing.
            foreach (HXLDCont c in hMatchContours)
                c?.Dispose();
            hMatchContours.Clear();
            foreach (HXLDCont c in hChipMatchContours)
                c?.Dispose();
            hChipMatchContours.Clear();
            DisposeRegions(RegionTrans);
            DisposeRegions(RegionTransEro);
            // PreFlaws nests four levels deep: the outer list, the dictionary values by key, and
            // two list levels. A null at any level is skipped, not treated as an error.
            foreach (Dictionary<int, List<List<PreFlawInfo>>> byRegion in PreFlaws)
            {
                if (byRegion == null)
                    continue;
                foreach (List<List<PreFlawInfo>> lists in byRegion.Values)
                {
                    if (lists == null)
                        continue;
                    foreach (List<PreFlawInfo> list in lists)
                    {
                        if (list == null)
                            continue;
                        foreach (PreFlawInfo p in list)
                            p?.hRegion?.Dispose();
                    }
                }
            }
            PreFlaws.Clear();
            foreach (FlawInfo f in Flaws)
                f?.hRegion?.Dispose();
            Flaws.Clear();
            // Its preFlawInfos, flawInfos and meaData.hObjects are read without a null check, so
            // those collections must be non-null whenever defectData is set, or this foreach
            // throws.
            if (defectData != null)
            {
                defectData.TransRegion?.Dispose();
                defectData.DefectRegion?.Dispose();
                defectData.TransRegionEro?.Dispose();
                foreach (PreFlawInfo p in defectData.preFlawInfos)
                    p?.hRegion?.Dispose();
                foreach (FlawInfo f in defectData.flawInfos)
                    f?.hRegion?.Dispose();
                foreach (HObject o in defectData.meaData.hObjects)
                    o?.Dispose();
                // Setting defectData to null makes a second Dispose skip this block, so these
                // regions are not freed twice.
                defectData = null;
            }
        }

        /// <summary>
        /// Used by both RegionTrans and RegionTransEro. It frees every region of every inner list,
        /// then empties the outer list in place, so the property keeps the same list object.
        /// </summary>
        private static void DisposeRegions(List<List<HRegion>> regions)
        {
            foreach (List<HRegion> list in regions)
            {
                if (list == null)
                    continue;
                foreach (HRegion r in list)
                    r?.Dispose();
            }
            regions.Clear();
        }
    }
}
