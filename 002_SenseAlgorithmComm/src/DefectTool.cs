/*
 * Inspects an image inside a transformed inspection region with HALCON operators and reports the
 * outcome in a DefectData object. Every public Find method creates a new DefectData, starts a
 * TimeCount, runs inside try/catch so a failure is logged through AppLog instead of thrown, and
 * puts its verdict in Found. When AppCfg.Cfg.showMode is set, the methods also fill display data
 * such as TransRegion, preFlawInfos, flawInfos and DefectRegion. FindBlobDefect combines a static
 * threshold stage and a dynamic stage and calls IsSpaceDefect for extra per-channel comparisons,
 * while FindMeasureDefect fits edges or circles and scales pixel values linearly.
 */
using System;
using System.Collections.Generic;
using HalconDotNet;


namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// 缺陷类
    /// </summary>
    public class DefectTool
    {
       
        /// <summary>
        /// 查找线缺陷
        /// </summary>
        /// <param name="image"> 输入图片</param>
        /// <param name="defect">DefectBaseInfo  缺陷特性</param>
        /// <param name="mlpHandle">mlpHandle  MLP区域分类模型</param>
        /// <param name="regionTrans">regionTrans  仿射变换后的检测范围</param>
        /// <param name="defectData">缺陷结果数据</param>
        /// <returns>是否有Error</returns>
        public bool FindLineDefect(HImage image, DefectBaseInfo defect, HClassMlp mlpHandle, HRegion regionTrans, out DefectData defectData)
        {   
            //日志计时模块
            bool ret = true;
            // The inspection result is built in this fresh DefectData. The bool return only
            // reports whether an exception was caught, so a detected flaw still returns true with
            // defectData.Found set. The chain is fixed: median filter, RGB split and HSV
            // conversion, MLP pixel classification, weld blob location, fixed-size squares around
            // the weld centre, green, blue and saturation segmentations merged into wire
            // candidates, linking of inner and outer wire parts, skeleton, then area and distance
            // tests. All sizes and thresholds here are literal pixel and gray values; defect
            // supplies only imgchannel.
            defectData = new DefectData();
            // The timer is read into ProcTime only on the path that runs all the way through the
            // distance checks.
            TimeCount t = new TimeCount();
            t.Reset();
            try
            {
                // 显示模式下 
                if (AppCfg.Cfg.showMode)
                {
                    // In display mode the transformed inspection region is cloned into the result,
                    // so the result holds its own copy and the caller keeps ownership of
                    // regionTrans.
                    defectData.TransRegion = regionTrans.Clone();
                }

                // All iconic variables are declared together so each can be created as an empty
                // object below. Every operator call then disposes the old object before
                // overwriting it through an out parameter, which needs a valid object to start
                // from.
                HObject ImageReducedOrigin, ImageR, ImageG, ImageB, ImageH, ImageS, ImageV;
                HObject ClassRegion1, ClassRegion2, RegionIntersection, RegionOpening, RegionClosing, ConnectedRegions, SelectedRegions;
                HObject WeldRectangle, OuterRectangle, InnerRectangle, SideRectangle;
                // ShowRegions starts empty and accumulates the side, outer and inner squares plus
                // the dilated wire skeleton. It is both the display overlay and the input of the
                // area test near the end, so changing what is appended changes that verdict.
                HObject ShowRegions = null;
                HObject UnionRectangle, CropRectangle, ImageReducedG, MiddleRectangle, RingRegion, LineRegion, LineOpening,
                    ClosingRegion, LineClosing, ImageMedianG, ImageSubG, ImageSubMedianG, BrightRegion, DilatedOuterRectangle,
                    BrightDifference, BrightOpening, BrightClosing, BrightConnected, DarkRegion, DarkRegionB, DarkOpening,
                    DarkConnected, DarkSelected, DarkUnion, ImageReducedS, ImageMedianS, ImageSubS, ImageMeanS, SaturationRegion,
                    UnionRegion1, UnionRegion2, ClosedUnion, CandidateRegion, MiddleCandidate, MiddleConnected, MiddleSelected,
                    OuterCandidate, OuterConnected, OuterSelected;
                // LinkLine and LinkLineDilation are regenerated only when the two wire parts are
                // closer than 75 pixels; otherwise they keep their empty initial value when the
                // union further down reads them.
                HObject LinkLine = null;
                HObject LinkLineDilation = null;
                HObject LinkUnion1, LinkUnion2, WireRegion, WireConnected, WireSkeleton;

                // Control tuples are created empty so the Dispose call placed before each operator
                // that writes them is valid, including on first use.
                HTuple hv_OffsetRow = new HTuple(), hv_OffsetColumn = new HTuple();
                HTuple hv_Row = new HTuple(), hv_Column = new HTuple(), hv_Phi = new HTuple();
                HTuple hv_Length1 = new HTuple(), hv_Length2 = new HTuple();
                HTuple hv_CropRow1 = new HTuple(), hv_CropColumn1 = new HTuple();
                HTuple hv_CropRow2 = new HTuple(), hv_CropColumn2 = new HTuple();
                HTuple hv_DistMin = new HTuple(), hv_LinkRow1 = new HTuple(), hv_LinkColumn1 = new HTuple();
                HTuple hv_LinkRow2 = new HTuple(), hv_LinkColumn2 = new HTuple();

                //防止异常要先进行初始化操作 
                HOperatorSet.GenEmptyObj(out ImageReducedOrigin);
                HOperatorSet.GenEmptyObj(out ImageR);
                HOperatorSet.GenEmptyObj(out ImageG);
                HOperatorSet.GenEmptyObj(out ImageB);
                HOperatorSet.GenEmptyObj(out ImageH);
                HOperatorSet.GenEmptyObj(out ImageS);
                HOperatorSet.GenEmptyObj(out ImageV);
                HOperatorSet.GenEmptyObj(out ClassRegion1);
                HOperatorSet.GenEmptyObj(out ClassRegion2);
                HOperatorSet.GenEmptyObj(out RegionIntersection);
                HOperatorSet.GenEmptyObj(out RegionOpening);
                HOperatorSet.GenEmptyObj(out RegionClosing);
                HOperatorSet.GenEmptyObj(out ConnectedRegions);
                HOperatorSet.GenEmptyObj(out SelectedRegions);
                HOperatorSet.GenEmptyObj(out WeldRectangle);
                HOperatorSet.GenEmptyObj(out OuterRectangle);
                HOperatorSet.GenEmptyObj(out InnerRectangle);
                HOperatorSet.GenEmptyObj(out SideRectangle);
                HOperatorSet.GenEmptyObj(out ShowRegions);
                HOperatorSet.GenEmptyObj(out UnionRectangle);
                HOperatorSet.GenEmptyObj(out CropRectangle);
                HOperatorSet.GenEmptyObj(out ImageReducedG);
                HOperatorSet.GenEmptyObj(out MiddleRectangle);
                HOperatorSet.GenEmptyObj(out RingRegion);
                HOperatorSet.GenEmptyObj(out LineRegion);
                HOperatorSet.GenEmptyObj(out LineOpening);
                HOperatorSet.GenEmptyObj(out ClosingRegion);
                HOperatorSet.GenEmptyObj(out LineClosing);
                HOperatorSet.GenEmptyObj(out ImageMedianG);
                HOperatorSet.GenEmptyObj(out ImageSubG);
                HOperatorSet.GenEmptyObj(out ImageSubMedianG);
                HOperatorSet.GenEmptyObj(out BrightRegion);
                HOperatorSet.GenEmptyObj(out DilatedOuterRectangle);
                HOperatorSet.GenEmptyObj(out BrightDifference);
                HOperatorSet.GenEmptyObj(out BrightOpening);
                HOperatorSet.GenEmptyObj(out BrightClosing);
                HOperatorSet.GenEmptyObj(out BrightConnected);
                HOperatorSet.GenEmptyObj(out DarkRegion);
                HOperatorSet.GenEmptyObj(out DarkRegionB);
                HOperatorSet.GenEmptyObj(out DarkOpening);
                HOperatorSet.GenEmptyObj(out DarkConnected);
                HOperatorSet.GenEmptyObj(out DarkSelected);
                HOperatorSet.GenEmptyObj(out DarkUnion);
                HOperatorSet.GenEmptyObj(out ImageReducedS);
                HOperatorSet.GenEmptyObj(out ImageMedianS);
                HOperatorSet.GenEmptyObj(out ImageSubS);
                HOperatorSet.GenEmptyObj(out ImageMeanS);
                HOperatorSet.GenEmptyObj(out SaturationRegion);
                HOperatorSet.GenEmptyObj(out UnionRegion1);
                HOperatorSet.GenEmptyObj(out UnionRegion2);
                HOperatorSet.GenEmptyObj(out ClosedUnion);
                HOperatorSet.GenEmptyObj(out CandidateRegion);
                HOperatorSet.GenEmptyObj(out MiddleCandidate);
                HOperatorSet.GenEmptyObj(out MiddleConnected);
                HOperatorSet.GenEmptyObj(out MiddleSelected);
                HOperatorSet.GenEmptyObj(out OuterCandidate);
                HOperatorSet.GenEmptyObj(out OuterConnected);
                HOperatorSet.GenEmptyObj(out OuterSelected);
                HOperatorSet.GenEmptyObj(out LinkLine);
                HOperatorSet.GenEmptyObj(out LinkLineDilation);
                HOperatorSet.GenEmptyObj(out LinkUnion1);
                HOperatorSet.GenEmptyObj(out LinkUnion2);
                HOperatorSet.GenEmptyObj(out WireRegion);
                HOperatorSet.GenEmptyObj(out WireConnected);
                HOperatorSet.GenEmptyObj(out WireSkeleton);

                hv_OffsetRow.Dispose();
                // Fixed offset from the weld centre to the side square, in image coordinates where
                // rows grow downward: 290 rows below and 75 columns left of the weld centre. The
                // same offset is reused for the DistancePr test near the end, so SideRectangle and
                // that distance test refer to the same point.
                hv_OffsetRow = 290;

                hv_OffsetColumn.Dispose();
                hv_OffsetColumn = -75;

                // 截取检测区域并进行滤波
                ImageReducedOrigin.Dispose();
                // ReduceDomain restricts every later operator on this image, and on the channels
                // split from it, to the pixels of regionTrans.
                HOperatorSet.ReduceDomain((HObject)image, (HObject)regionTrans, out ImageReducedOrigin);
                {
                    HObject ExpTmpOutVar_0;
                    // A 3 x 3 median removes isolated noisy pixels before the channels are split
                    // and classified. The temporary variable keeps the unfiltered image alive
                    // until the filtered one exists, then disposes it and takes its place; the
                    // same swap pattern recurs throughout the method.
                    HOperatorSet.MedianRect(ImageReducedOrigin, out ExpTmpOutVar_0, 3, 3);
                    ImageReducedOrigin.Dispose();
                    ImageReducedOrigin = ExpTmpOutVar_0;
                }

                // 分解通道并转换到HSV空间
                ImageR.Dispose();
                ImageG.Dispose();
                ImageB.Dispose();
                // Decompose3 expects a three-channel colour image; an image with another channel
                // count makes the operator throw, and the catch turns that into a false return.
                HOperatorSet.Decompose3(ImageReducedOrigin, out ImageR, out ImageG, out ImageB);
                ImageH.Dispose();
                ImageS.Dispose();
                ImageV.Dispose();
                // The HSV conversion works on the median-filtered channels; its saturation channel
                // ImageS feeds the saturation segmentation further down.
                HOperatorSet.TransFromRgb(ImageR, ImageG, ImageB, out ImageH, out ImageS, out ImageV, "hsv");

                // 调用MLP模型进行区域分类
                HImage ImageClassify = new HImage(ImageReducedOrigin);
                // The MLP labels each pixel of the filtered colour image with a class. With
                // rejection threshold 0.5, pixels whose best class probability is below 0.5 are
                // left out of every class region. ClassRegions holds one region per class, in
                // class order.
                HRegion ClassRegions = mlpHandle.ClassifyImageClassMlp(ImageClassify, 0.5);

                ClassRegion1.Dispose();
                // SelectObj is 1-based: object 1 is the first class region, which later supplies
                // LineRegion, and object 2 is the second class region, used to locate the weld. A
                // classifier with fewer than two classes makes the second selection throw.
                HOperatorSet.SelectObj(ClassRegions, out ClassRegion1, 1);
                ClassRegion2.Dispose();
                HOperatorSet.SelectObj(ClassRegions, out ClassRegion2, 2);

                RegionIntersection.Dispose();
                // Only second-class pixels inside regionTrans are considered for the weld blob.
                HOperatorSet.Intersection((HObject)regionTrans, ClassRegion2, out RegionIntersection);

                // 形态学处理给区域分开
                RegionOpening.Dispose();
                // Opening with radius 3.5 removes specks and thin bridges up to about 7 pixels
                // across; the closing with radius 15.5 that follows merges fragments separated by
                // gaps of up to about 31 pixels into one blob.
                HOperatorSet.OpeningCircle(RegionIntersection, out RegionOpening, 3.5);

                RegionClosing.Dispose();
                HOperatorSet.ClosingCircle(RegionOpening, out RegionClosing, 15.5);

                ConnectedRegions.Dispose();
                HOperatorSet.Connection(RegionClosing, out ConnectedRegions);
                SelectedRegions.Dispose();
                // max_area keeps only the largest connected component, so one weld blob is assumed
                // per inspection region.
                HOperatorSet.SelectShapeStd(ConnectedRegions, out SelectedRegions, "max_area", 70);

                // 获取焊接区域Row Column坐标点
                WeldRectangle.Dispose();
                // The blob is first replaced by its axis-parallel bounding rectangle, so
                // SmallestRectangle2 returns that box's centre and an angle aligned with the image
                // axes instead of following a ragged blob outline.
                HOperatorSet.ShapeTrans(SelectedRegions, out WeldRectangle, "rectangle1");
                hv_Row.Dispose();
                hv_Column.Dispose();
                hv_Phi.Dispose();
                hv_Length1.Dispose();
                hv_Length2.Dispose();
                // Only Row, Column and Phi are used afterwards; Length1 and Length2 of the weld
                // box do not scale the squares, whose half-side lengths are fixed.
                HOperatorSet.SmallestRectangle2(WeldRectangle, out hv_Row, out hv_Column, out hv_Phi, out hv_Length1, out hv_Length2);
                OuterRectangle.Dispose();
                // OuterRectangle has half-side 77, so it spans about 155 x 155 pixels, roughly
                // 24025 pixels of area. It is concentric with InnerRectangle (half-side 25) and,
                // further down, MiddleRectangle (half-side 60), all sharing the weld centre and
                // angle.
                HOperatorSet.GenRectangle2(out OuterRectangle, hv_Row, hv_Column, hv_Phi, 77, 77);

                InnerRectangle.Dispose();
                HOperatorSet.GenRectangle2(out InnerRectangle, hv_Row, hv_Column, hv_Phi, 25, 25);

                using (new HDevDisposeHelper())
                {
                    SideRectangle.Dispose();
                    // SideRectangle is axis-aligned (angle 0) with half-side 40. Example: a weld
                    // centre at row 500, column 800 places it at row 790, column 725, spanning
                    // rows 750 to 830 and columns 685 to 765.
                    HOperatorSet.GenRectangle2(out SideRectangle, hv_Row + hv_OffsetRow, hv_Column + hv_OffsetColumn, 0, 40, 40);
                }

                {
                    HObject ExpTmpOutVar_0;
                    // The concatenation order is side square, outer square, inner square, and the
                    // dilated skeleton is appended later. Each object keeps its own area, which
                    // matters for the area test on ShowRegions.
                    HOperatorSet.ConcatObj(ShowRegions, SideRectangle, out ExpTmpOutVar_0);
                    ShowRegions.Dispose();
                    ShowRegions = ExpTmpOutVar_0;
                }
                {
                    HObject ExpTmpOutVar_0;
                    HOperatorSet.ConcatObj(ShowRegions, OuterRectangle, out ExpTmpOutVar_0);
                    ShowRegions.Dispose();
                    ShowRegions = ExpTmpOutVar_0;
                }
                {
                    HObject ExpTmpOutVar_0;
                    HOperatorSet.ConcatObj(ShowRegions, InnerRectangle, out ExpTmpOutVar_0);
                    ShowRegions.Dispose();
                    ShowRegions = ExpTmpOutVar_0;
                }

                UnionRectangle.Dispose();
                // The union of the outer and side squares gives one region whose axis-parallel
                // bounding box covers both; that box becomes the crop window.
                HOperatorSet.Union2(OuterRectangle, SideRectangle, out UnionRectangle);
                // 根据Row Column坐标点截取T方块
                hv_CropRow1.Dispose();
                hv_CropColumn1.Dispose();
                hv_CropRow2.Dispose();
                hv_CropColumn2.Dispose();
                // SmallestRectangle1 returns the top-left and bottom-right corners of that union.
                HOperatorSet.SmallestRectangle1(UnionRectangle, out hv_CropRow1, out hv_CropColumn1, out hv_CropRow2, out hv_CropColumn2);
                using (new HDevDisposeHelper())
                {
                    CropRectangle.Dispose();
                    // The crop window keeps the union's bounds but extends 20 rows further down.
                    // Example: with the squares from the example above, the union spans rows 423
                    // to 830 and columns 685 to 877, and the crop box becomes rows 423 to 850.
                    HOperatorSet.GenRectangle1(out CropRectangle, hv_CropRow1, hv_CropColumn1, hv_CropRow2 + 20, hv_CropColumn2);
                }

                ImageReducedG.Dispose();
                // ReduceDomain intersects the new region with the existing domain, so the green
                // channel is limited to pixels that lie both in regionTrans and in the crop box.
                HOperatorSet.ReduceDomain(ImageG, CropRectangle, out ImageReducedG);

                MiddleRectangle.Dispose();
                // MiddleRectangle (half-side 60) subtracted from the outer square (half-side 77)
                // leaves a ring about 17 pixels wide along the weld square's border; that ring is
                // cut out of the line and dark segmentations.
                HOperatorSet.GenRectangle2(out MiddleRectangle, hv_Row, hv_Column, hv_Phi, 60, 60);

                RingRegion.Dispose();
                HOperatorSet.Difference(OuterRectangle, MiddleRectangle, out RingRegion);

                // 提取T方块内部的间隔线部分
                LineRegion.Dispose();
                // Line candidates are first-class pixels outside the ring, then clipped to the
                // crop box, so pixels inside the middle square and outside the outer square both
                // remain.
                HOperatorSet.Difference(ClassRegion1, RingRegion, out LineRegion);
                {
                    HObject ExpTmpOutVar_0;
                    HOperatorSet.Intersection(LineRegion, CropRectangle, out ExpTmpOutVar_0);
                    LineRegion.Dispose();
                    LineRegion = ExpTmpOutVar_0;
                }

                LineOpening.Dispose();
                // Opening with radius 1.5 drops one- and two-pixel noise before the two closings
                // bridge gaps between line pieces.
                HOperatorSet.OpeningCircle(LineRegion, out LineOpening, 1.5);

                ClosingRegion.Dispose();
                HOperatorSet.ClosingCircle(LineOpening, out ClosingRegion, 3.5);
                LineClosing.Dispose();
                // The larger closing with radius 11 joins line pieces separated by gaps of up to
                // about 22 pixels.
                HOperatorSet.ClosingCircle(ClosingRegion, out LineClosing, 11);

                // 对切割好的T方块进行滤波
                ImageMedianG.Dispose();
                // A 45 x 15 median over the green crop gives a local background that reaches much
                // further horizontally than vertically.
                HOperatorSet.MedianRect(ImageReducedG, out ImageMedianG, 45, 15);

                ImageSubG.Dispose();
                // The difference is median minus pixel, scaled by 1 and offset by 128, so a pixel
                // equal to its background maps to 128, a darker pixel lands above 128 and a
                // brighter one below; byte results clip at 0 and 255. Example: background 120 and
                // pixel 60 give 120 - 60 + 128 = 188.
                HOperatorSet.SubImage(ImageMedianG, ImageReducedG, out ImageSubG, 1, 128);
                ImageSubMedianG.Dispose();
                // A 3 x 3 median smooths the difference image so single-pixel spikes do not pass
                // the thresholds that follow.
                HOperatorSet.MedianRect(ImageSubG, out ImageSubMedianG, 3, 3);

                // 获取T方块内高亮部分且去除边缘部分的残留异常
                BrightRegion.Dispose();
                // Values 180 to 255 are pixels at least 52 gray levels darker than their local
                // green median, such as the 188 from the example above.
                HOperatorSet.Threshold(ImageSubMedianG, out BrightRegion, 180, 255);

                DilatedOuterRectangle.Dispose();
                // The outer square grown by 5 pixels is removed from this result and from the
                // saturation result, so both keep only responses more than about 5 pixels outside
                // the weld square.
                HOperatorSet.DilationCircle(OuterRectangle, out DilatedOuterRectangle, 5);

                BrightDifference.Dispose();
                HOperatorSet.Difference(BrightRegion, DilatedOuterRectangle, out BrightDifference);

                // 对取得的区域进行形态学的处理
                BrightOpening.Dispose();
                // Opening 1.5 then closing 3.5 removes noise and fills small gaps before the
                // components are split.
                HOperatorSet.OpeningCircle(BrightDifference, out BrightOpening, 1.5);

                BrightClosing.Dispose();
                HOperatorSet.ClosingCircle(BrightOpening, out BrightClosing, 3.5);

                BrightConnected.Dispose();
                HOperatorSet.Connection(BrightClosing, out BrightConnected);
                BrightDifference.Dispose();
                // BrightDifference is reused: it now holds only the largest component of the
                // cleaned result, and that is what joins the union later.
                HOperatorSet.SelectShapeStd(BrightConnected, out BrightDifference, "max_area", 70);

                //获取T方块内低亮部分且去除边缘部分的残留异常
                DarkRegion.Dispose();
                // Values 0 to 85 are pixels at least 43 gray levels brighter than their local
                // green median. Example: background 100 and pixel 150 give 100 - 150 + 128 = 78,
                // which is selected.
                HOperatorSet.Threshold(ImageSubMedianG, out DarkRegion, 0, 85);

                DarkRegionB.Dispose();
                // Blue values of 220 or below are kept, so the intersection removes dark-candidate
                // pixels whose blue value is above 220.
                HOperatorSet.Threshold(ImageB, out DarkRegionB, 0, 220);

                {
                    HObject ExpTmpOutVar_0;
                    HOperatorSet.Intersection(DarkRegion, DarkRegionB, out ExpTmpOutVar_0);
                    DarkRegion.Dispose();
                    DarkRegion = ExpTmpOutVar_0;
                }
                MiddleRectangle.Dispose();
                // MiddleRectangle and RingRegion are rebuilt from the same weld pose and sizes, so
                // the ring removed here is the same 17-pixel band as for the line candidates.
                HOperatorSet.GenRectangle2(out MiddleRectangle, hv_Row, hv_Column, hv_Phi, 60, 60);
                RingRegion.Dispose();
                HOperatorSet.Difference(OuterRectangle, MiddleRectangle, out RingRegion);
                {
                    HObject ExpTmpOutVar_0;
                    // Unlike the bright result, the dark result keeps pixels inside the middle
                    // square and outside the outer square; only the ring is cut out.
                    HOperatorSet.Difference(DarkRegion, RingRegion, out ExpTmpOutVar_0);
                    DarkRegion.Dispose();
                    DarkRegion = ExpTmpOutVar_0;
                }

                // 对取得的区域进行形态学的处理
                DarkOpening.Dispose();
                HOperatorSet.OpeningCircle(DarkRegion, out DarkOpening, 1.5);
                ClosingRegion.Dispose();
                // ClosingRegion is reused as scratch space; the 5 x 5 rectangle closing fills
                // small gaps equally in both directions.
                HOperatorSet.ClosingRectangle1(DarkOpening, out ClosingRegion, 5, 5);

                DarkConnected.Dispose();
                HOperatorSet.Connection(ClosingRegion, out DarkConnected);

                DarkSelected.Dispose();
                // Components from 40 to 99999 pixels are kept and then merged back into one
                // region, so specks under 40 pixels drop out.
                HOperatorSet.SelectShape(DarkConnected, out DarkSelected, "area", "and", 40, 99999);
                DarkUnion.Dispose();
                HOperatorSet.Union1(DarkSelected, out DarkUnion);

                // 提取饱和度通道内的高亮区域
                ImageReducedS.Dispose();
                // The saturation channel is restricted to the same crop box as the green channel.
                HOperatorSet.ReduceDomain(ImageS, CropRectangle, out ImageReducedS);
                ImageMedianS.Dispose();
                // The 55 x 5 median estimates a background that is very wide but only 5 rows tall.
                HOperatorSet.MedianRect(ImageReducedS, out ImageMedianS, 55, 5);
                ImageSubS.Dispose();
                // Here the subtraction is pixel minus median plus 128, the opposite order to the
                // green channel, so pixels more saturated than their neighbourhood rise above 128.
                HOperatorSet.SubImage(ImageReducedS, ImageMedianS, out ImageSubS, 1, 128);
                ImageMeanS.Dispose();
                HOperatorSet.MeanImage(ImageSubS, out ImageMeanS, 3, 3);

                SaturationRegion.Dispose();
                // After 3 x 3 mean smoothing, 185 to 255 means at least 57 levels above the local
                // median. Example: median 90 and pixel 150 give 150 - 90 + 128 = 188, selected
                // when the smoothing keeps it at 185 or more.
                HOperatorSet.Threshold(ImageMeanS, out SaturationRegion, 185, 255);
                {
                    HObject ExpTmpOutVar_0;
                    HOperatorSet.Difference(SaturationRegion, DilatedOuterRectangle, out ExpTmpOutVar_0);
                    SaturationRegion.Dispose();
                    SaturationRegion = ExpTmpOutVar_0;
                }

                // 综合所有分割结果
                UnionRegion1.Dispose();
                // The four partial results, dark pixels, saturation peaks, line pieces and the
                // largest bright component, are merged into one wire candidate region.
                HOperatorSet.Union2(DarkUnion, SaturationRegion, out UnionRegion1);
                UnionRegion2.Dispose();
                HOperatorSet.Union2(UnionRegion1, LineClosing, out UnionRegion2);
                {
                    HObject ExpTmpOutVar_0;
                    HOperatorSet.Union2(UnionRegion2, BrightDifference, out ExpTmpOutVar_0);
                    UnionRegion2.Dispose();
                    UnionRegion2 = ExpTmpOutVar_0;
                }
                ClosedUnion.Dispose();
                // Closing with a circle of radius 7 and then a rectangle 5 wide and 20 tall
                // bridges gaps, the rectangle reaching further vertically than horizontally.
                HOperatorSet.ClosingCircle(UnionRegion2, out ClosedUnion, 7);
                {
                    HObject ExpTmpOutVar_0;
                    HOperatorSet.ClosingRectangle1(ClosedUnion, out ExpTmpOutVar_0, 5, 20);
                    ClosedUnion.Dispose();
                    ClosedUnion = ExpTmpOutVar_0;
                }

                CandidateRegion.Dispose();
                // Removing the inner square (half-side 25) clears the weld centre. CandidateRegion
                // is a single unsplit region at this point, so the 50 to 99999 area filter below
                // acts on its total area: it is kept whole or emptied entirely, for example a
                // total of 120000 pixels empties it.
                HOperatorSet.Difference(ClosedUnion, InnerRectangle, out CandidateRegion);
                {
                    HObject ExpTmpOutVar_0;
                    HOperatorSet.SelectShape(CandidateRegion, out ExpTmpOutVar_0, "area", "and", 50, 99999);
                    CandidateRegion.Dispose();
                    CandidateRegion = ExpTmpOutVar_0;
                }
                {
                    HObject ExpTmpOutVar_0;
                    // A closing with radius 9 reconnects candidate pieces that the inner square or
                    // earlier filtering split apart.
                    HOperatorSet.ClosingCircle(CandidateRegion, out ExpTmpOutVar_0, 9);
                    CandidateRegion.Dispose();
                    CandidateRegion = ExpTmpOutVar_0;
                }

                // 分割出连通域，分别取T方块内部和外部的最大区域
                MiddleCandidate.Dispose();
                // The middle part is the largest candidate piece inside the middle square.
                HOperatorSet.Intersection(MiddleRectangle, CandidateRegion, out MiddleCandidate);
                MiddleConnected.Dispose();
                HOperatorSet.Connection(MiddleCandidate, out MiddleConnected);
                MiddleSelected.Dispose();
                HOperatorSet.SelectShapeStd(MiddleConnected, out MiddleSelected, "max_area", 70);

                OuterCandidate.Dispose();
                // The outer part is the largest candidate piece outside the outer square. The
                // 17-pixel ring between the middle and outer squares belongs to neither part, so a
                // wire crossing it shows up as two separate parts.
                HOperatorSet.Difference(CandidateRegion, OuterRectangle, out OuterCandidate);
                OuterConnected.Dispose();
                HOperatorSet.Connection(OuterCandidate, out OuterConnected);
                OuterSelected.Dispose();
                HOperatorSet.SelectShapeStd(OuterConnected, out OuterSelected, "max_area", 70);

                hv_DistMin.Dispose();
                hv_LinkRow1.Dispose();
                hv_LinkColumn1.Dispose();
                hv_LinkRow2.Dispose();
                hv_LinkColumn2.Dispose();
                HTuple hv_MiddleArea, hv_MiddleRow, hv_MiddleColumn;
                HTuple hv_OuterArea, hv_OuterRow, hv_OuterColumn;
                // AreaCenter returns one area per selected object; the length and greater-than-20
                // checks that follow guard against a missing or tiny part before TupleMax is used.
                HOperatorSet.AreaCenter(MiddleSelected, out hv_MiddleArea, out hv_MiddleRow, out hv_MiddleColumn);
                HOperatorSet.AreaCenter(OuterSelected, out hv_OuterArea, out hv_OuterRow, out hv_OuterColumn);
                // Linking needs both parts present with more than 20 pixels each; otherwise the
                // fallback takes the largest piece of all candidates.
                if (hv_MiddleArea.TupleLength() > 0 && hv_OuterArea.TupleLength() > 0 && hv_MiddleArea.TupleMax() > 20 && hv_OuterArea.TupleMax() > 20)
                {
                    // DistanceRrMin returns the shortest distance between the parts and the
                    // closest point in each; those two points are the ends of the link line.
                    HOperatorSet.DistanceRrMin(MiddleSelected, OuterSelected, out hv_DistMin, out hv_LinkRow1, out hv_LinkColumn1, out hv_LinkRow2, out hv_LinkColumn2);

                    // 两部分距离较近时用直线连接
                    if ((int)(new HTuple(hv_DistMin.TupleLess(75))) != 0)
                    {
                        // Only when the parts are under 75 pixels apart is a one-pixel line drawn
                        // between the closest points and dilated with radius 3.5 into a band about
                        // 8 pixels wide.
                        LinkLine.Dispose();
                        HOperatorSet.GenRegionLine(out LinkLine, hv_LinkRow1, hv_LinkColumn1, hv_LinkRow2, hv_LinkColumn2);
                        LinkLineDilation.Dispose();
                        HOperatorSet.DilationCircle(LinkLine, out LinkLineDilation, 3.5);
                    }
                    LinkUnion1.Dispose();
                    // The link band, the outer part and the middle part are merged into one
                    // region.
                    HOperatorSet.Union2(LinkLineDilation, OuterSelected, out LinkUnion1);
                    LinkUnion2.Dispose();
                    HOperatorSet.Union2(LinkUnion1, MiddleSelected, out LinkUnion2);
                    WireRegion.Dispose();
                    // A radius-3.5 closing smooths the joins, and the largest connected piece of
                    // the result becomes WireRegion.
                    HOperatorSet.ClosingCircle(LinkUnion2, out WireRegion, 3.5);
                    WireConnected.Dispose();
                    HOperatorSet.Connection(WireRegion, out WireConnected);
                    WireRegion.Dispose();
                    HOperatorSet.SelectShapeStd(WireConnected, out WireRegion, "max_area", 70);
                }
                else
                {
                    HObject CandidateConnected = new HObject();
                    HOperatorSet.Connection(CandidateRegion, out CandidateConnected);
                    // Fallback: the candidate region is split and its largest piece becomes
                    // WireRegion.
                    HOperatorSet.SelectShapeStd(CandidateConnected, out WireRegion, "max_area", 70);
                }

                // 标记出异常区域
                WireSkeleton.Dispose();
                // The skeleton reduces WireRegion to a one-pixel centre line; its pixel count is
                // tested further down and is zero when no wire was found.
                HOperatorSet.Skeleton(WireRegion, out WireSkeleton);

                HObject SkeletonDilation = new HObject();
                // Dilating the skeleton with radius 3.5 gives a band about 8 pixels wide that is
                // appended to ShowRegions for display and for the area test.
                HOperatorSet.DilationCircle(WireSkeleton, out SkeletonDilation, 3.5);
                {
                    HObject ExpTmpOutVar_0;
                    HOperatorSet.ConcatObj(ShowRegions, SkeletonDilation, out ExpTmpOutVar_0);
                    ShowRegions.Dispose();
                    ShowRegions = ExpTmpOutVar_0;
                }

                HTuple hv_ShowArea, hv_ShowRow, hv_ShowColumn;
                // AreaCenter yields one area per object in ShowRegions, and TupleMax picks the
                // largest single object, not the sum. With all squares present that is normally
                // the outer square at about 24025 pixels, unless the dilated skeleton band is
                // larger.
                HOperatorSet.AreaCenter(ShowRegions, out hv_ShowArea, out hv_ShowRow, out hv_ShowColumn);
                // The HRegion wrapper over all shown objects is what goes into the preview and
                // flaw entries.
                HRegion ShowRegion = new HRegion(ShowRegions);
                if (hv_ShowArea.TupleLength() > 0 && hv_ShowArea.TupleMax() > 0)
                {
                    // The preview entry is recorded only in display mode and only when at least
                    // one shown object has pixels.
                    if (AppCfg.Cfg.showMode)
                    {
                        PreFlawInfo preflawInfo = new PreFlawInfo();
                        preflawInfo.desc = "预处理";
                        preflawInfo.hRegion = ShowRegion;
                        preflawInfo.CalFeatures();
                        preflawInfo.imgChannel = defect.imgchannel;
                        defectData.preFlawInfos.Add(preflawInfo);
                    }
                }
                //区域面积小于15000或大于30000则判为芯片缺失
                if (hv_ShowArea.TupleLength() < 1 || hv_ShowArea.TupleMax() < 15000 || hv_ShowArea.TupleMax() > 30000)
                {
                    // With limits 15000 to 30000, the outer square of about 24025 pixels passes on
                    // its own; the test fires when no object reaches 15000 pixels or the skeleton
                    // band alone exceeds 30000. This verdict returns immediately, so the skeleton
                    // and distance tests do not run.
                    defectData.Found = true;
                    if (AppCfg.Cfg.showMode)
                    {
                        FlawInfo flawInfo = new FlawInfo();
                        flawInfo.desc = "红色芯片缺失";
                        flawInfo.hRegion = ShowRegion;
                        flawInfo.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flawInfo);
                        defectData.DefectRegion = ShowRegion.Union1();
                    }
                    return ret;
                }

                HTuple hv_SkeletonArea, hv_SkeletonRow, hv_SkeletonColumn;
                // Only the first skeleton area value is read; WireRegion holds at most one region
                // after the max_area selection.
                HOperatorSet.AreaCenter(WireSkeleton, out hv_SkeletonArea, out hv_SkeletonRow, out hv_SkeletonColumn);

                // An empty result or a zero-pixel skeleton means no wire was found; it is reported
                // before the distance tests, which need a wire contour.
                if (hv_SkeletonArea.TupleLength() < 1 || hv_SkeletonArea.TupleSelect(0) <= 0)
                {
                    defectData.Found = true;
                    if (AppCfg.Cfg.showMode)
                    {
                        FlawInfo flawInfo = new FlawInfo();
                        flawInfo.desc = "焊线区域缺失";
                        flawInfo.hRegion = ShowRegion;
                        flawInfo.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flawInfo);
                        defectData.DefectRegion = ShowRegion.Union1();
                    }
                    return ret;
                }

                //焊线区域与侧边方块中心距离判断
                HTuple hv_DistanceMin = new HTuple(), hv_DistanceMax = new HTuple();
                using (new HDevDisposeHelper())
                {
                    // DistancePr gives the minimum and maximum distance from the wire's pixels to
                    // the side-square centre; only the minimum is tested, so this part passes if
                    // any wire pixel comes within 180 pixels of that point.
                    HOperatorSet.DistancePr(WireRegion, hv_Row + hv_OffsetRow, hv_Column + hv_OffsetColumn, out hv_DistanceMin, out hv_DistanceMax);
                }

                //焊线轮廓与焊接区域中心距离判断
                HObject WireContour = new HObject();
                // The wire's border contour and a single-point contour at the weld centre are
                // compared by DistanceCcMinPoints, which returns the shortest distance and the
                // closest point on each contour.
                HOperatorSet.GenContourRegionXld(WireRegion, out WireContour, "border");
                HObject CenterContour = new HObject();
                HOperatorSet.GenContourPolygonXld(out CenterContour, hv_Row, hv_Column);
                HTuple hv_ContDist, hv_ContRow1, hv_ContColumn1, hv_ContRow2, hv_ContColumn2;
                HOperatorSet.DistanceCcMinPoints(CenterContour, WireContour, "fast_point_to_segment",
                    out hv_ContDist, out hv_ContRow1, out hv_ContColumn1, out hv_ContRow2, out hv_ContColumn2);

                // RowDiff is the vertical part of that shortest connection: the absolute row
                // difference between the two closest points.
                HTuple hv_RowDiff = (hv_ContRow2.TupleSelect(0) - hv_ContRow1.TupleSelect(0)).TupleAbs();

                // A defect is reported when the nearest wire pixel is more than 180 pixels from
                // the side-square centre, when the wire border is more than 80 pixels from the
                // weld centre, or when it is more than 45 pixels away with a vertical offset above
                // 58. Example: ContDist 50 with RowDiff 60 fires the third clause; ContDist 50
                // with RowDiff 30 passes.
                if (hv_DistanceMin > 180 || hv_ContDist > 80 || (hv_ContDist > 45 && hv_RowDiff.TupleSelect(0) > 58))
                {
                    defectData.Found = true;
                    if (AppCfg.Cfg.showMode)
                    {
                        FlawInfo flawInfo = new FlawInfo();
                        flawInfo.desc = "焊线长度错误或距离错误";
                        flawInfo.hRegion = ShowRegion;
                        flawInfo.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flawInfo);
                        defectData.DefectRegion = ShowRegion.Union1();
                    }
                }
                else
                {
                    // Found is cleared explicitly when all distance limits hold.
                    defectData.Found = false;
                }

                if (hv_DistanceMin > 180 || hv_ContDist > 80 || (hv_ContDist > 45 && hv_RowDiff.TupleSelect(0) > 58))
                {
                    defectData.Found = true;
                    if (AppCfg.Cfg.showMode)
                    {
                        FlawInfo flawInfo = new FlawInfo();
                        flawInfo.desc = "焊线长度错误或距离错误";
                        flawInfo.hRegion = ShowRegion;
                        flawInfo.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flawInfo);
                        defectData.DefectRegion = ShowRegion.Union1();
                    }
                }
                else
                {
                    defectData.Found = false;
                }

                //释放中间变量
                ImageReducedOrigin.Dispose();
                // Intermediate objects are released here on the path that passes the area and
                // skeleton checks; the verdict returns above leave before reaching this block.
                ImageR.Dispose();
                ImageG.Dispose();
                ImageB.Dispose();
                ImageH.Dispose();
                ImageS.Dispose();
                ImageV.Dispose();
                ClassRegion1.Dispose();
                ClassRegion2.Dispose();
                RegionIntersection.Dispose();
                RegionOpening.Dispose();
                RegionClosing.Dispose();
                ConnectedRegions.Dispose();
                SelectedRegions.Dispose();
                WeldRectangle.Dispose();
                OuterRectangle.Dispose();
                InnerRectangle.Dispose();
                SideRectangle.Dispose();
                ShowRegions.Dispose();
                UnionRectangle.Dispose();
                CropRectangle.Dispose();
                ImageReducedG.Dispose();
                MiddleRectangle.Dispose();
                RingRegion.Dispose();
                LineRegion.Dispose();
                LineOpening.Dispose();
                ClosingRegion.Dispose();
                LineClosing.Dispose();
                ImageMedianG.Dispose();
                ImageSubG.Dispose();
                ImageSubMedianG.Dispose();
                BrightRegion.Dispose();
                DilatedOuterRectangle.Dispose();
                BrightDifference.Dispose();
                BrightOpening.Dispose();
                BrightClosing.Dispose();
                BrightConnected.Dispose();
                DarkRegion.Dispose();
                DarkRegionB.Dispose();
                DarkOpening.Dispose();
                DarkConnected.Dispose();
                DarkSelected.Dispose();
                DarkUnion.Dispose();
                ImageReducedS.Dispose();
                ImageMedianS.Dispose();
                ImageSubS.Dispose();
                ImageMeanS.Dispose();
                SaturationRegion.Dispose();
                UnionRegion1.Dispose();
                UnionRegion2.Dispose();
                ClosedUnion.Dispose();
                CandidateRegion.Dispose();
                MiddleCandidate.Dispose();
                MiddleConnected.Dispose();
                MiddleSelected.Dispose();
                OuterCandidate.Dispose();
                OuterConnected.Dispose();
                OuterSelected.Dispose();
                LinkLine.Dispose();
                LinkLineDilation.Dispose();
                LinkUnion1.Dispose();
                LinkUnion2.Dispose();
                WireRegion.Dispose();
                WireConnected.Dispose();
                WireSkeleton.Dispose();
                hv_OffsetRow.Dispose();
                hv_OffsetColumn.Dispose();
                hv_Row.Dispose();
                hv_Column.Dispose();
                hv_Phi.Dispose();
                hv_Length1.Dispose();
                hv_Length2.Dispose();
                hv_CropRow1.Dispose();
                hv_CropColumn1.Dispose();
                hv_CropRow2.Dispose();
                hv_CropColumn2.Dispose();
                hv_DistMin.Dispose();
                hv_LinkRow1.Dispose();
                hv_LinkColumn1.Dispose();
                hv_LinkRow2.Dispose();
                hv_LinkColumn2.Dispose();
                // Elapsed time is recorded here at the end of the full path.
                defectData.ProcTime = t.GetTime();
            } 
            catch (Exception ex)
            {
                // The exception text is logged and the return value becomes false; defectData
                // keeps whatever fields were set before the failure.
                AppLog.Error("FindLineDefect Error:" + ex.ToString());
                ret = false;
            }
            // Returns true unless an exception was caught; the verdict itself is read from
            // defectData.Found.
            return ret;
        }

        /// <summary>
        /// 查找Psst点缺陷
        /// </summary>
        /// <param name="image"> 输入图片</param>
        /// <param name="defect">PsstPointsInfo 普斯塞特缺陷特性</param>
        /// <param name="regionTrans">regionTrans  仿射变换后的检测范围</param>
        /// <param name="defectData">缺陷结果数据</param>
        /// <returns>是否有Error</returns>
        public bool FindPsstPointsDefect(HImage image, LinesDetectInfo defect, HRegion regionTrans, out DefectData defectData)
        {
            //日志计时模块
            bool ret = true;
            // Point check: threshold the inspection region in one direction, open it, and compare
            // the total area of the remaining pixels with minArea and maxArea. The bool only
            // reports whether an exception occurred; the verdict is in defectData.Found.
            defectData = new DefectData();
            TimeCount t = new TimeCount();
            t.Reset();
            try
            {
                // 显示模式下 
                if (AppCfg.Cfg.showMode)
                {
                    // Display copy of the inspection region, owned by the result.
                    defectData.TransRegion = regionTrans.Clone();
                }

                // The reduced image limits the threshold to the pixels of regionTrans.
                HImage ReduceDomain = image.ReduceDomain(regionTrans);
                HRegion grayThrfun = new HRegion();
                // DefectContrast.亮瑕疵 selects thre to 255; every other contrast value selects 0 to
                // thre. Both bounds are inclusive, so a pixel equal to thre belongs to either
                // band.
                if (defect.contrast == DefectContrast.亮瑕疵)
                {
                    grayThrfun = ReduceDomain.Threshold((double)defect.thre, (double)255);
                }
                else
                {
                    grayThrfun = ReduceDomain.Threshold((double)0, (double)defect.thre);
                }

                // Opening with a circle of radius openSize removes blobs and branches narrower
                // than about twice that radius.
                grayThrfun = grayThrfun.OpeningCircle(defect.openSize);

                HTuple Area, hv_Row, hv_Column;
                // Threshold returns one region, so Area holds a single value: the total pixel
                // count of all remaining blobs together, not per blob.
                HOperatorSet.AreaCenter(grayThrfun, out Area, out hv_Row, out hv_Column);
                // The preview entry is added whenever the area tuple is non-empty, which holds
                // after a single-region threshold even when that region has no pixels.
                if ((int)((new HTuple(Area.TupleLength())).TupleGreater(0)) != 0)
                {
                    if (AppCfg.Cfg.showMode)
                    {
                        PreFlawInfo preflawInfo = new PreFlawInfo();
                        preflawInfo.desc = "预处理";
                        preflawInfo.hRegion = grayThrfun.Clone();
                        preflawInfo.CalFeatures();
                        preflawInfo.imgChannel = defect.imgchannel;
                        defectData.preFlawInfos.Add(preflawInfo);
                    }
                }
                // 如果区域小于下限或大于上限
                if ((int)(new HTuple((Area.TupleSelect(0)).TupleLess(defect.minArea))) != 0 || (int)(new HTuple((Area.TupleSelect(0)).TupleGreater(defect.maxArea))) != 0)
                {
                    // Example: minArea 200 and maxArea 800 flag totals of 150 or 950 and pass 500.
                    // A threshold that found nothing gives a total of 0, which is flagged whenever
                    // minArea is positive.
                    defectData.Found = true;
                    if (AppCfg.Cfg.showMode)
                    {
                        FlawInfo flawInfo = new FlawInfo();
                        // The flaw text carries the measured total area with two decimals.
                        flawInfo.desc = "焊点异常 焊点面积：" + Area.TupleSelect(0).D.ToString("f2");
                        flawInfo.hRegion = grayThrfun.Clone();
                        flawInfo.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flawInfo);
                        // The defect region is the union of the thresholded pixels, already a
                        // single region here.
                        defectData.DefectRegion = grayThrfun.Union1();
                    }
                    return ret;
                }
                // Found is cleared and time recorded only when the area lies inside the limits.
                defectData.Found = false;
                defectData.ProcTime = t.GetTime();
            }
            catch (Exception ex)
            {
                AppLog.Error("FindPsstLineDefect Error:" + ex.ToString());
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// 查找Psst线缺陷
        /// </summary>
        /// <param name="image"> 输入图片</param>
        /// <param name="defect">PsstLineInfo 普斯塞特缺陷特性</param>
        /// <param name="regionTrans">regionTrans  仿射变换后的检测范围</param>
        /// <param name="defectData">缺陷结果数据</param>
        /// <returns>是否有Error</returns>
        public bool FindPsstLineDefect(HImage image, LinesDetectInfo defect, HRegion regionTrans, out DefectData defectData)
        {
            //日志计时模块
            bool ret = true;
            // Line check: the same threshold and opening as the point check, but only the largest
            // connected blob is measured and only a lower area limit applies, so a wire that is
            // short or broken into pieces each below minArea is flagged.
            defectData = new DefectData();
            TimeCount t = new TimeCount();
            t.Reset();
            try
            {
                // 显示模式下 
                if (AppCfg.Cfg.showMode)
                {
                    defectData.TransRegion = regionTrans.Clone();
                }

                HImage ReduceDomain = image.ReduceDomain(regionTrans);
                HRegion grayThrfun = new HRegion();
                if (defect.contrast == DefectContrast.亮瑕疵)
                {
                    grayThrfun = ReduceDomain.Threshold((double)defect.thre, (double)255);
                }
                else
                {
                    grayThrfun = ReduceDomain.Threshold((double)0, (double)defect.thre);
                }

                grayThrfun = grayThrfun.OpeningCircle(defect.openSize);
                // Splitting into components and keeping the max_area one means a broken line is
                // judged by its largest piece. Example: pieces of 300 and 250 pixels with minArea
                // 400 give 300, which is flagged.
                grayThrfun = grayThrfun.Connection();
                grayThrfun = grayThrfun.SelectShapeStd("max_area", 70);
                HTuple Area, hv_Row, hv_Column;
                HOperatorSet.AreaCenter(grayThrfun, out Area, out hv_Row, out hv_Column);
                // The clone is shared by the preview entry and the flaw entry.
                HRegion Region = grayThrfun.Clone();
                if ((int)((new HTuple(Area.TupleLength())).TupleGreater(0)) != 0)
                {
                    if (AppCfg.Cfg.showMode)
                    {
                        PreFlawInfo preflawInfo = new PreFlawInfo();
                        preflawInfo.desc = "预处理";
                        preflawInfo.hRegion = Region;
                        preflawInfo.CalFeatures();
                        preflawInfo.imgChannel = defect.imgchannel;
                        defectData.preFlawInfos.Add(preflawInfo);
                    }
                }
                // 如果区域小于下限
                if ((int)(new HTuple((Area.TupleSelect(0)).TupleLess(defect.minArea))) != 0)
                {
                    // A largest blob below minArea sets Found; there is no upper limit, so any
                    // longer or thicker blob passes.
                    defectData.Found = true;
                    if (AppCfg.Cfg.showMode)
                    {
                        FlawInfo flawInfo = new FlawInfo();
                        flawInfo.desc = "焊线缺失";
                        flawInfo.hRegion = Region;
                        flawInfo.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flawInfo);
                        // The defect region is that single largest blob.
                        defectData.DefectRegion = Region.Union1();
                    }
                    return ret;
                }
                defectData.Found = false;
                defectData.ProcTime = t.GetTime();
            }
            catch (Exception ex)
            {
                AppLog.Error("FindPsstLineDefect Error:" + ex.ToString());
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// 查找Psst线参数报表分段缺陷
        /// </summary>
        /// <param name="image"> 输入图片</param>
        /// <param name="start_row">起始行</param>
        /// <param name="start_col">起始列</param>
        /// <param name="end_row">结束行</param>
        /// <param name="end_col">结束列</param>
        /// <param name="defect">PsstLineInfo 普斯塞特缺陷特性</param>
        /// <param name="defectData">缺陷结果数据</param>
        /// <returns>是否有Error</returns>
        public bool FindPsstSegLineDefect(HImage image, LinesDetectInfo defect, double start_row, double start_col, double end_row, double end_col,
            out DefectData defectData)
        {
            //日志计时模块
            bool ret = true;
            // Segmented line check: a band is built along the given segment and measured across at
            // evenly spaced points, where two or more edges count as a hit. A run of more than
            // checkNumber consecutive misses flags the wire as missing.
            defectData = new DefectData();
            TimeCount t = new TimeCount();
            t.Reset();
            try
            {
                HRegion RegionLine = new HRegion();
                // The line region's smallest rotated rectangle gives its centre, its angle and its
                // half-length along the line.
                RegionLine.GenRegionLine((HTuple)start_row, (HTuple)start_col, (HTuple)end_row, (HTuple)end_col);
                RegionLine.SmallestRectangle2(out double row, out double col, out double phi, out double length1, out double length2);
                // The half-width is set to three times lineWidth, so the band is six line widths
                // wide. Example: lineWidth 4 gives half-width 12 and a band about 25 pixels
                // across.
                length2 = defect.lineWidth * 3;
                // GenRectangle2 on the same HRegion replaces the line pixels with the band, which
                // becomes both the display region and the image domain.
                RegionLine.GenRectangle2(row, col, phi, length1, length2);
                // 显示模式下 
                if (AppCfg.Cfg.showMode)
                {
                    defectData.TransRegion = RegionLine.Clone();
                }

                HImage ReduceDomain = image.ReduceDomain(RegionLine);

                HTuple Width, Height;
                // Image width and height size the measure objects for the full image.
                image.GetImageSize(out Width, out Height);
                // 根据划线两端坐标生成长条矩形，沿线分段测量边缘以检查假焊
                double lineLength = Math.Sqrt(Math.Pow((start_row - end_row), 2) + Math.Pow((start_col - end_col), 2));
                // lineLength is the straight distance between the end points, and cellPitch is how
                // many lineSegLength steps fit, truncated: 400 pixels with lineSegLength 30 gives
                // 13.33, truncated to 13.
                int cellPitch = (int)(lineLength / defect.lineSegLength);
                // The walk starts at the start point; each iteration measures at the next step
                // point.
                double row1 = start_row, col1 = start_col;
                HMeasure Measure = new HMeasure();
                // MeasureTotalRegion gathers all edge marks and miss rectangles for display; it
                // starts as an empty region so ConcatObj can append to it.
                HRegion MeasureTotalRegion = new HRegion();
                HRegion MeasureRegion = new HRegion();
                HRegion MeasureErrorRegion = new HRegion();
                MeasureTotalRegion.GenEmptyRegion();
                // flag starts true and is cleared only by a run of misses; with cellPitch of 1 or
                // less the loop does not run and the wire passes.
                bool flag = true;
                int wrongTimes = 0;
                // The loop runs cellPitch - 1 times, measuring at steps 1 to cellPitch - 1, so the
                // end point itself is not measured. With cellPitch 13 that is 12 measurements.
                for (int i = 0; i < cellPitch - 1; i++)
                {
                    // Each new point moves 1/(cellPitch - i) of the remaining way to the end,
                    // which gives equal steps of lineLength / cellPitch. Example: from column 100
                    // to 500 with 13 steps, the first point is (100 x 12 + 500) / 13 ≈ 130.8 and
                    // the second (130.8 x 11 + 500) / 12 ≈ 161.5.
                    double row2 = (row1 * (cellPitch - i - 1) + end_row) / (cellPitch - i), col2 = (col1 * (cellPitch - i - 1) + end_col) / (cellPitch - i);

                    HTuple Angle;
                    // AngleLl between a horizontal reference line, (0,0) to (0,100), and the
                    // direction from the current point to the end point gives the line's direction
                    // in radians.
                    HOperatorSet.AngleLl(0, 0, 0, 100, row2, col2, end_row, end_col, out Angle);

                    // Adding 1.5707963, about pi/2, turns the measuring rectangle so its profile
                    // runs across the wire. Half-length lineWidth and half-width 3 keep it short
                    // across the wire and narrow along it.
                    Measure.GenMeasureRectangle2(row2, col2, (Angle[0].D) + 1.5707963,
                        (double)defect.lineWidth, 3,
                        (int)Width[0], (int)Height[0], "nearest_neighbor");
                    // Sigma 1 and amplitude threshold thre, with all polarities and all edges, so
                    // every strong enough transition along the cross profile is returned.
                    Measure.MeasurePos(ReduceDomain, 1, (double)defect.thre, "all", "all", out HTuple RowEdge, out HTuple ColumnEdge, out HTuple Amplitude, out HTuple Dist);
                    if ((int)((new HTuple(RowEdge.TupleLength())).TupleGreaterEqual(2)) != 0)
                    {
                        for (int j = 0; j < RowEdge.TupleLength(); j++)
                        {
                            MeasureRegion.Dispose();
                            // Each edge point is marked with a radius-2 circle appended to the
                            // display collection.
                            MeasureRegion.GenCircle((double)RowEdge[j], (double)ColumnEdge[j], 2);
                            MeasureTotalRegion = MeasureTotalRegion.ConcatObj(MeasureRegion);
                        }
                        // Resetting the counter on every hit means only consecutive misses count.
                        // Example: checkNumber 2 with the sequence miss, miss, hit, miss, miss
                        // never exceeds 2, so the wire passes.
                        wrongTimes = 0;
                    }
                    else
                    {
                        MeasureErrorRegion.Dispose();
                        // A miss marks the measuring rectangle itself, so the gap is visible in
                        // the display.
                        MeasureErrorRegion.GenRectangle2(row2, col2, (Angle[0].D) + 1.5707963, (double)defect.lineWidth, 3);
                        MeasureTotalRegion = MeasureTotalRegion.ConcatObj(MeasureErrorRegion);
                        wrongTimes += 1;
                    }
                    // The next step starts from the point just measured, which keeps the steps
                    // equal.
                    row1 = row2;
                    col1 = col2;
                    // Once more than checkNumber misses in a row are counted, flag stays false for
                    // the rest of the loop.
                    if (wrongTimes > defect.checkNumber)
                        flag = false;
                }
                // All marks are merged into one region for display and for the defect region.
                MeasureTotalRegion = MeasureTotalRegion.Union1();
                if (AppCfg.Cfg.showMode)
                {
                    PreFlawInfo preflawInfo = new PreFlawInfo();
                    preflawInfo.desc = "预处理";
                    preflawInfo.hRegion = MeasureTotalRegion;
                    preflawInfo.CalFeatures();
                    preflawInfo.imgChannel = defect.imgchannel;
                    defectData.preFlawInfos.Add(preflawInfo);
                }
                // flag false means a long enough run of misses occurred somewhere along the line.
                if (!flag)
                {
                    defectData.Found = true;
                    if (AppCfg.Cfg.showMode)
                    {
                        FlawInfo flawInfo = new FlawInfo();
                        flawInfo.desc = "普斯塞特焊线分段检测缺失";
                        flawInfo.hRegion = MeasureTotalRegion;
                        flawInfo.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flawInfo);
                        defectData.DefectRegion = MeasureTotalRegion.Union1();
                    }
                    return ret;
                }
                // No long run of misses: the wire is reported as present, the scratch regions are
                // released and time is recorded.
                defectData.Found = false;
                MeasureRegion.Dispose();
                MeasureErrorRegion.Dispose();
                defectData.ProcTime = t.GetTime();
            }
            catch (Exception ex)
            {
                AppLog.Error("FindPsstLineDefect Error:" + ex.ToString());
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// 判断空间相关性
        /// </summary>
        /// <param name="roi">缺陷区域</param>
        /// <param name="roiTrans">仿射变换区域</param>
        /// <param name="spaceLogic">关联区域结构体</param>
        /// <param name="imgSpace">变换通道图片</param>
        /// <returns></returns>
        private bool IsSpaceDefect(HRegion roi, HRegion roiTrans, SpaceLogic spaceLogic, HImage imgSpace)
        {
            // Compares the mean gray value of roi with that of roiTrans, both measured in
            // imgSpace, and returns whether the relation in spaceLogic holds. ret starts true, so
            // a logicType that matches none of the cases, or an exception, also yields true.
            bool ret = true;
            try
            {
                double mean, deviation;
                // Intensity returns the mean and the standard deviation of the gray values under
                // the region; only the means are compared.
                mean = roi.Intensity(imgSpace, out deviation);

                double meanTrans, deviationTrans;
                meanTrans = roiTrans.Intensity(imgSpace, out deviationTrans);
                switch (spaceLogic.logicType)
                {
                    // LogicType.暗 holds when roi is at least logicvalue darker than roiTrans.
                    // Example: roiTrans mean 120 and logicvalue 15: a roi mean of 100 holds, 105
                    // holds on the boundary, 110 fails.
                    case LogicType.暗:
                        if (mean > (meanTrans - spaceLogic.logicvalue))
                            ret = false;
                        break;
                    // LogicType.亮 holds when roi is at least logicvalue brighter: with 120 and 15,
                    // a roi mean of 135 holds and 130 fails.
                    case LogicType.亮:
                        if (mean < (meanTrans + spaceLogic.logicvalue))
                            ret = false;
                        break;
                    // LogicType.相等 holds when roi stays within plus or minus logicvalue of
                    // roiTrans: with 120 and 15 the accepted range is 105 to 135.
                    case LogicType.相等:
                        if ((mean < (meanTrans - spaceLogic.logicvalue)) || (mean > (meanTrans + spaceLogic.logicvalue)))
                            ret = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and ret keeps its value of true.
                AppLog.Error(ex.ToString());
            }
            return ret;
        }
        /// <summary>
        /// 查询blob缺陷
        /// </summary>
        /// <param name="image"></param>
        /// <param name="images"></param>
        /// <param name="defect"></param>
        /// <param name="regionBase"></param>
        /// <param name="regionTrans"></param>
        /// <param name="defectData"></param>
        /// <param name="spaceImages"></param>
        /// <param name="RowCenter"></param>
        /// <param name="ColCenter"></param>
        /// <param name="imgSizeW"></param>
        /// <param name="imgSizeH"></param>
        public bool FindBlobDefect(DefectInfo defect, HRegion regionTrans, HRegion regionBase, HImage image, List<HImage> images, out DefectData defectData, List<HImage> spaceImages = null,double RowCenter = 0, double ColCenter = 0, int imgSizeW = 0, int imgSizeH = 0)
        {
            // ret is set to true only after an exception, which is reported as a defect. The method
            // also returns true from the detection branches below and false otherwise.
            bool ret = false;
            // Runs two optional stages on the image reduced to regionTrans. The static stage
            // (defect.enabled) thresholds by gray bands or chained colour bands, cleans and splits
            // the result, then tries count, area, area-ratio and summed-area tests in that order.
            // The dynamic stage (defect.funenable) compares the image with a local or global
            // reference and tries the same kinds of tests. The first test that fires fills
            // defectData and returns true; if none fires, Found is left untouched.
            defectData = new DefectData();
            TimeCount t = new TimeCount();
            t.Reset();
            try
            {
                // 显示模式下 
                if (AppCfg.Cfg.showMode)
                    defectData.TransRegion = regionTrans.Clone();

                string what;
                // The string is the polarity argument of the dynamic operators: 'dark' for
                // DefectContrast.暗瑕疵 and 'light' for any other contrast value.
                if (defect.contrast == DefectContrast.暗瑕疵)
                {
                    what = "dark";
                }
                else
                {
                    what = "light";
                }

                // 获取图片尺寸
                int imgWidth, imgHeight;
                // The image size is used only by FunType.Standard, to check that the band around
                // regionTrans lies inside the image.
                image.GetImageSize(out imgWidth, out imgHeight);

                // All static gray thresholds and the dynamic filters work on this reduced image.
                HImage ImageReducedOrigin = image.ReduceDomain(regionTrans);



                /***************************************静态*****************************************/
                // 对图像进行阈值分割
                if (defect.enabled)
                {
                    // r1 starts as an empty region, so a disabled first band still leaves a valid
                    // region for the steps below.
                    HRegion r1 = new HRegion();
                    r1.GenEmptyRegion();

                    // colorPlus[0] is read for every threshold type, so the collection needs at
                    // least one entry even for the gray bands; reading from an empty one throws
                    // into the catch.
                    ColorPlus ColorPlus = defect.colorPlus[0];

                    switch (defect.thresholdType)
                    {
                        // ThresholdType.普通: up to three gray bands, each used only when both of
                        // its bounds are non-negative, so a negative bound switches that band off.
                        // The enabled bands are united. Example: bands 0 to 40 and 200 to 255 with
                        // the third off select the very dark and the very bright pixels.
                        case ThresholdType.普通:
                            if (defect.thresholddown >= 0 && defect.thresholdup >= 0)
                            {
                                r1.Dispose();
                                r1 = ImageReducedOrigin.Threshold((double)defect.thresholddown, (double)defect.thresholdup);
                            }
                            // The second and third bands are added to whatever r1 already holds,
                            // which is the empty region if the first band was off.
                            if (defect.thresholddown2 >= 0 && defect.thresholdup2 >= 0)
                            {
                                HRegion region2 = ImageReducedOrigin.Threshold((double)defect.thresholddown2, (double)defect.thresholdup2);
                                HRegion tempr1 = r1.Union2(region2);
                                r1.Dispose();
                                r1 = tempr1;
                            }
                            if (defect.thresholddown3 >= 0 && defect.thresholdup3 >= 0)
                            {
                                HRegion region3 = ImageReducedOrigin.Threshold((double)defect.thresholddown3, (double)defect.thresholdup3);
                                HRegion tempr1 = r1.Union2(region3);
                                r1.Dispose();
                                r1 = tempr1;
                            }
                            break;
                        // ThresholdType.循环: like the plain bands, but a band whose lower bound is
                        // greater than its upper bound wraps around. Example: down 230 and up 20
                        // select 0 to 20 together with 230 to 255.
                        case ThresholdType.循环:
                            if (defect.thresholddown >= 0 && defect.thresholdup >= 0)
                            {
                                r1.Dispose();
                                if (defect.thresholddown > defect.thresholdup)
                                {
                                    HRegion rtemp = ImageReducedOrigin.Threshold(0, (double)defect.thresholdup);
                                    HRegion rtemp1 = ImageReducedOrigin.Threshold((double)defect.thresholddown, (double)255);
                                    r1.Dispose();
                                    r1 = rtemp.Union2(rtemp1);
                                    rtemp.Dispose();
                                    rtemp1.Dispose();
                                }
                                else
                                {
                                    r1 = ImageReducedOrigin.Threshold((double)defect.thresholddown, (double)defect.thresholdup);
                                }
                            }
                            // As in the plain mode, the second and third bands are united with the
                            // current r1 and apply the same wrap rule.
                            if (defect.thresholddown2 >= 0 && defect.thresholdup2 >= 0)
                            {
                                if (defect.thresholddown2 > defect.thresholdup2)
                                {
                                    HRegion rtemp = ImageReducedOrigin.Threshold(0, (double)defect.thresholdup2);
                                    HRegion rtemp1 = ImageReducedOrigin.Threshold((double)defect.thresholddown2, (double)255);
                                    HRegion tempr1 = r1.Union2(rtemp);
                                    r1.Dispose();
                                    r1 = (tempr1.Union2(rtemp1));
                                    rtemp.Dispose();
                                    rtemp1.Dispose();
                                    tempr1.Dispose();
                                }
                                else
                                {
                                    HRegion rtemp = ImageReducedOrigin.Threshold((double)defect.thresholddown2, (double)defect.thresholdup2);
                                    HRegion tempr1 = r1.Union2(rtemp);
                                    r1.Dispose();
                                    r1 = tempr1;
                                    rtemp.Dispose();
                                }
                            }
                            if (defect.thresholddown3 >= 0 && defect.thresholdup3 >= 0)
                            {
                                if (defect.thresholddown3 > defect.thresholdup3)
                                {
                                    HRegion rtemp = ImageReducedOrigin.Threshold(0, (double)defect.thresholdup3);
                                    HRegion rtemp1 = ImageReducedOrigin.Threshold((double)defect.thresholddown3, (double)255);
                                    HRegion tempr1 = r1.Union2(rtemp);
                                    r1.Dispose();
                                    r1 = (tempr1.Union2(rtemp1));
                                    rtemp.Dispose();
                                    rtemp1.Dispose();
                                    tempr1.Dispose();
                                }
                                else
                                {
                                    HRegion rtemp = ImageReducedOrigin.Threshold((double)defect.thresholddown3, (double)defect.thresholdup3);
                                    HRegion tempr1 = r1.Union2(rtemp);
                                    r1.Dispose();
                                    r1 = tempr1;
                                    rtemp.Dispose();
                                }
                            }
                            break;
                        // ThresholdType.颜色RGB chains three thresholds: the image at index 1 of
                        // spaceImages with the R bounds, index 2 with the G bounds restricted to
                        // the pixels the first kept, and index 3 with the B bounds restricted
                        // likewise. r1 ends as pixels inside all three bands, so spaceImages needs
                        // at least four entries.
                        case ThresholdType.颜色RGB:
                            {
                                HImage ImageReducedOriginR = spaceImages[1].ReduceDomain(regionTrans);

                                HRegion colorThre1 = new HRegion();
                                // Each channel band wraps when its lower bound exceeds its upper
                                // bound, as in the cyclic mode: down 240 and up 10 select 240 to
                                // 255 plus 0 to 10.
                                if (ColorPlus.threDownR > ColorPlus.threUpR)
                                {
                                    HRegion colorThre1Temp = ImageReducedOriginR.Threshold(ColorPlus.threDownR, (double)255);
                                    HRegion colorThre1Temp1 = ImageReducedOriginR.Threshold((double)0, ColorPlus.threUpR);
                                    colorThre1 = colorThre1Temp.Union2(colorThre1Temp1);
                                    colorThre1Temp.Dispose();
                                    colorThre1Temp1.Dispose();
                                }
                                else
                                {
                                    colorThre1 = ImageReducedOriginR.Threshold(ColorPlus.threDownR, ColorPlus.threUpR);
                                }

                                // Restricting the next channel's domain to colorThre1 is what
                                // turns the chain into an intersection of the bands.
                                HImage ImageReducedOriginG = spaceImages[2].ReduceDomain(colorThre1);
                                HRegion colorThre2 = new HRegion();
                                if (ColorPlus.threDownG > ColorPlus.threUpG)
                                {
                                    HRegion colorThre2Temp = ImageReducedOriginG.Threshold(ColorPlus.threDownG, (double)255);
                                    HRegion colorThre2Temp1 = ImageReducedOriginG.Threshold((double)0, ColorPlus.threUpG);
                                    colorThre2 = colorThre2Temp.Union2(colorThre2Temp1);
                                    colorThre2Temp.Dispose();
                                    colorThre2Temp1.Dispose();
                                }
                                else
                                {
                                    colorThre2 = ImageReducedOriginG.Threshold(ColorPlus.threDownG, ColorPlus.threUpG);
                                }

                                HImage ImageReducedOriginB = spaceImages[3].ReduceDomain(colorThre2);
                                HRegion colorThre3 = new HRegion();
                                if (ColorPlus.threDownB > ColorPlus.threUpB)
                                {
                                    HRegion colorThre3Temp = ImageReducedOriginB.Threshold(ColorPlus.threDownB, (double)255);
                                    HRegion colorThre3Temp1 = ImageReducedOriginB.Threshold((double)0, ColorPlus.threUpB);
                                    colorThre3 = colorThre3Temp.Union2(colorThre3Temp1);
                                    colorThre3Temp.Dispose();
                                    colorThre3Temp1.Dispose();
                                }
                                else
                                {
                                    colorThre3 = ImageReducedOriginB.Threshold(ColorPlus.threDownB, ColorPlus.threUpB);
                                }
                                // The last band's result becomes r1, and the intermediate images
                                // and regions are released.
                                r1.Dispose();
                                r1 = colorThre3;

                                ImageReducedOriginR.Dispose();
                                colorThre1.Dispose();
                                ImageReducedOriginG.Dispose();
                                colorThre2.Dispose();
                                ImageReducedOriginB.Dispose();
                                break;
                            }
                        // ThresholdType.颜色HSV runs the same chain on indices 4, 5 and 6 with the
                        // H, S and V bounds, so spaceImages needs at least seven entries.
                        case ThresholdType.颜色HSV:
                            {
                                HImage ImageReducedOriginH = spaceImages[4].ReduceDomain(regionTrans);
                                HRegion colorThre1 = new HRegion();
                                if (ColorPlus.threDownH > ColorPlus.threUpH)
                                {
                                    HRegion colorThre1Temp = ImageReducedOriginH.Threshold(ColorPlus.threDownH, (double)255);
                                    HRegion colorThre1Temp1 = ImageReducedOriginH.Threshold((double)0, ColorPlus.threUpH);
                                    colorThre1 = colorThre1Temp.Union2(colorThre1Temp1);
                                    colorThre1Temp.Dispose();
                                    colorThre1Temp1.Dispose();
                                }
                                else
                                {
                                    colorThre1 = ImageReducedOriginH.Threshold(ColorPlus.threDownH, ColorPlus.threUpH);
                                }

                                HImage ImageReducedOriginS = spaceImages[5].ReduceDomain(colorThre1);
                                HRegion colorThre2 = new HRegion();
                                if (ColorPlus.threDownS > ColorPlus.threUpS)
                                {
                                    HRegion colorThre2Temp = ImageReducedOriginS.Threshold(ColorPlus.threDownS, (double)255);
                                    HRegion colorThre2Temp1 = ImageReducedOriginS.Threshold((double)0, ColorPlus.threUpS);
                                    colorThre2 = colorThre2Temp.Union2(colorThre2Temp1);
                                    colorThre2Temp.Dispose();
                                    colorThre2Temp1.Dispose();
                                }
                                else
                                {
                                    colorThre2 = ImageReducedOriginS.Threshold(ColorPlus.threDownS, ColorPlus.threUpS);
                                }

                                HImage ImageReducedOriginV = spaceImages[6].ReduceDomain(colorThre2);
                                HRegion colorThre3 = new HRegion();
                                if (ColorPlus.threDownV > ColorPlus.threUpV)
                                {
                                    HRegion colorThre3Temp = ImageReducedOriginV.Threshold(ColorPlus.threDownV, (double)255);
                                    HRegion colorThre3Temp1 = ImageReducedOriginV.Threshold((double)0, ColorPlus.threUpV);
                                    colorThre3 = colorThre3Temp.Union2(colorThre3Temp1);
                                    colorThre3Temp.Dispose();
                                    colorThre3Temp1.Dispose();
                                }
                                else
                                {
                                    colorThre3 = ImageReducedOriginV.Threshold(ColorPlus.threDownV, ColorPlus.threUpV);
                                }
                                r1.Dispose();
                                r1 = colorThre3;

                                ImageReducedOriginH.Dispose();
                                colorThre1.Dispose();
                                ImageReducedOriginS.Dispose();
                                colorThre2.Dispose();
                                ImageReducedOriginV.Dispose();
                                break;
                            }
                        // ThresholdType.颜色Plus chains all six bands over indices 1 to 6, R, G and
                        // B, then H, S and V; a pixel must lie inside every band.
                        case ThresholdType.颜色Plus:
                            {
                                HImage ImageReducedOriginR = spaceImages[1].ReduceDomain(regionTrans);
                                HRegion colorThre1 = new HRegion();
                                if (ColorPlus.threDownR > ColorPlus.threUpR)
                                {
                                    HRegion colorThre1Temp = ImageReducedOriginR.Threshold(ColorPlus.threDownR, (double)255);
                                    HRegion colorThre1Temp1 = ImageReducedOriginR.Threshold((double)0, ColorPlus.threUpR);
                                    colorThre1 = colorThre1Temp.Union2(colorThre1Temp1);
                                    colorThre1Temp.Dispose();
                                    colorThre1Temp1.Dispose();
                                }
                                else
                                {
                                    colorThre1 = ImageReducedOriginR.Threshold(ColorPlus.threDownR, ColorPlus.threUpR);
                                }

                                HImage ImageReducedOriginG = spaceImages[2].ReduceDomain(colorThre1);
                                HRegion colorThre2 = new HRegion();
                                if (ColorPlus.threDownG > ColorPlus.threUpG)
                                {
                                    HRegion colorThre2Temp = ImageReducedOriginG.Threshold(ColorPlus.threDownG, (double)255);
                                    HRegion colorThre2Temp1 = ImageReducedOriginG.Threshold((double)0, ColorPlus.threUpG);
                                    colorThre2 = colorThre2Temp.Union2(colorThre2Temp1);
                                    colorThre2Temp.Dispose();
                                    colorThre2Temp1.Dispose();
                                }
                                else
                                {
                                    colorThre2 = ImageReducedOriginG.Threshold(ColorPlus.threDownG, ColorPlus.threUpG);
                                }

                                HImage ImageReducedOriginB = spaceImages[3].ReduceDomain(colorThre2);
                                HRegion colorThre3 = new HRegion();
                                if (ColorPlus.threDownB > ColorPlus.threUpB)
                                {
                                    HRegion colorThre3Temp = ImageReducedOriginB.Threshold(ColorPlus.threDownB, (double)255);
                                    HRegion colorThre3Temp1 = ImageReducedOriginB.Threshold((double)0, ColorPlus.threUpB);
                                    colorThre3 = colorThre3Temp.Union2(colorThre3Temp1);
                                    colorThre3Temp.Dispose();
                                    colorThre3Temp1.Dispose();
                                }
                                else
                                {
                                    colorThre3 = ImageReducedOriginB.Threshold(ColorPlus.threDownB, ColorPlus.threUpB);
                                }

                                // From here the H, S and V bands continue the same chain, each
                                // restricted to the pixels the previous band kept.
                                HImage ImageReducedOriginH = spaceImages[4].ReduceDomain(colorThre3);
                                HRegion colorThre4 = new HRegion();
                                if (ColorPlus.threDownH > ColorPlus.threUpH)
                                {
                                    HRegion colorThre4Temp = ImageReducedOriginH.Threshold(ColorPlus.threDownH, (double)255);
                                    HRegion colorThre4Temp1 = ImageReducedOriginH.Threshold((double)0, ColorPlus.threUpH);
                                    colorThre4 = colorThre4Temp.Union2(colorThre4Temp1);
                                    colorThre4Temp.Dispose();
                                    colorThre4Temp1.Dispose();
                                }
                                else
                                {
                                    colorThre4 = ImageReducedOriginH.Threshold(ColorPlus.threDownH, ColorPlus.threUpH);
                                }

                                HImage ImageReducedOriginS = spaceImages[5].ReduceDomain(colorThre4);
                                HRegion colorThre5 = new HRegion();
                                if (ColorPlus.threDownS > ColorPlus.threUpS)
                                {
                                    HRegion colorThre5Temp = ImageReducedOriginS.Threshold(ColorPlus.threDownS, (double)255);
                                    HRegion colorThre5Temp1 = ImageReducedOriginS.Threshold((double)0, ColorPlus.threUpS);
                                    colorThre5 = colorThre5Temp.Union2(colorThre5Temp1);
                                    colorThre5Temp.Dispose();
                                    colorThre5Temp1.Dispose();
                                }
                                else
                                {
                                    colorThre5 = ImageReducedOriginS.Threshold(ColorPlus.threDownS, ColorPlus.threUpS);
                                }

                                HImage ImageReducedOriginV = spaceImages[6].ReduceDomain(colorThre5);
                                HRegion colorThre6 = new HRegion();
                                if (ColorPlus.threDownV > ColorPlus.threUpV)
                                {
                                    HRegion colorThre6Temp = ImageReducedOriginV.Threshold(ColorPlus.threDownV, (double)255);
                                    HRegion colorThre6Temp1 = ImageReducedOriginV.Threshold((double)0, ColorPlus.threUpV);
                                    colorThre6 = colorThre6Temp.Union2(colorThre6Temp1);
                                    colorThre6Temp.Dispose();
                                    colorThre6Temp1.Dispose();
                                }
                                else
                                {
                                    colorThre6 = ImageReducedOriginV.Threshold(ColorPlus.threDownV, ColorPlus.threUpV);
                                }
                                r1.Dispose();
                                r1 = colorThre6;

                                ImageReducedOriginR.Dispose();
                                colorThre1.Dispose();
                                ImageReducedOriginG.Dispose();
                                colorThre2.Dispose();
                                ImageReducedOriginB.Dispose();
                                colorThre3.Dispose();
                                ImageReducedOriginH.Dispose();
                                colorThre4.Dispose();
                                ImageReducedOriginS.Dispose();
                                colorThre5.Dispose();
                                ImageReducedOriginV.Dispose();

                                break;
                            }
                    }
                    
                    // Border filter: keeps only the components of r1 whose distance to the outline
                    // of regionTrans is 0, that is, which overlap that outline, and drops all
                    // others. It runs only when r1 has pixels.
                    if (defect.filterBorder && r1.Area > 0)
                    {
                        HXLDCont rc = regionTrans.GenContourRegionXld("border");
                        // 'margin' turns the border contour back into a region of its outline
                        // pixels only, not the filled area.
                        HRegion r2 = rc.GenRegionContourXld("margin");
                        r2 = r2.Union1();
                        HRegion r3 = r1.Connection();
                        int count = (int)r3.CountObj();
                        HRegion r4 = new HRegion();
                        r4.GenEmptyRegion();
                        if (count > 0)
                        {
                            HRegion r5;
                            HTuple row1 = new HTuple();
                            HTuple col1 = new HTuple();
                            HTuple row2 = new HTuple();
                            HTuple col2 = new HTuple();
                            double tempDis;
                            // Objects are 1-based, so k runs from 1 to count.
                            for (int k = 1; k <= count; k++)
                            {
                                r5 = r3.SelectObj(k);
                                row1.Dispose();
                                col1.Dispose();
                                row2.Dispose();
                                col2.Dispose();
                                tempDis = r5.DistanceRrMin(r2, out row1, out col1, out row2, out col2);
                                // DistanceRrMin returns 0 when the component overlaps the outline;
                                // a component that merely lies next to it gets a distance of 1 or
                                // more and is dropped.
                                if (tempDis == 0)
                                {
                                    r4 = r4.ConcatObj(r5);
                                }
                                r5.Dispose();
                            }
                        }
                        r1.Dispose();
                        // The kept components are merged back into one region; with none kept r1
                        // becomes empty.
                        r1 = r4.Union1();
                        rc.Dispose();
                        r2.Dispose();
                        r3.Dispose();
                        r4.Dispose();
                    }

                    // 是否填充小孔
                    if (defect.closevalue > 0)
                    {
                        // closevalue is a circle radius; the closing fills holes and gaps up to
                        // about twice that width. It runs before the opening, so gaps are bridged
                        // before specks are removed.
                        HRegion r2 = r1.ClosingCircle(defect.closevalue);
                        r1.Dispose();
                        r1 = r2;
                    }

                    // 是否去掉小区域
                    // r1: 阈值分割结果
                    if (defect.openvalue > 0)
                    {
                        // openvalue is a circle radius; the opening removes parts narrower than
                        // about twice that.
                        HRegion r2 = r1.OpeningCircle(defect.openvalue);
                        r1.Dispose();
                        r1 = r2;
                    }
                    // 形态学开闭运算

                    // 对阈值分割结果进行 connection 分析，提取区域
                    HRegion r6 = r1.Connection();
                    // From here r1 is a tuple of components, so every count and area test below
                    // works per component.
                    r1.Dispose();
                    r1 = r6;
                    // 如果需要缩小检测范围，使用原始图像进行腐蚀
                    // 缩小区域   边缘一般较亮 
                    if (defect.erovalue1 > 0)
                    {
                        //检查范围缩小
                        HRegion ErosionCircle = regionTrans.ErosionCircle(defect.erovalue1 + 0.5);
                        if (AppCfg.Cfg.showMode)
                            defectData.TransRegionEro = ErosionCircle;
                        // regionTrans is shrunk by erovalue1 + 0.5 pixels and intersected with
                        // every component; with erovalue1 3 the radius is 3.5, so pixels within
                        // about 3 to 4 pixels of the region edge are cut away. Connection then
                        // splits any component that the cut divided.
                        HRegion r2 = r1.Intersection(ErosionCircle);
                        r1.Dispose();
                        r1 = r2.Connection();
                        r2.Dispose();
                    }
                    if (AppCfg.Cfg.showMode)
                    {
                        // One preview entry per component, tagged static. area_rate is the
                        // component's area as a whole percentage of regionBase's area, truncated:
                        // 150 pixels of a 6000-pixel base gives 2.
                        for (int i = 1; i <= r1.CountObj(); i++)
                        {
                            PreFlawInfo preflawInfo = new PreFlawInfo();
                            preflawInfo.desc = "静态";
                            HRegion temp = r1.SelectObj(i);
                            preflawInfo.hRegion = r1.SelectObj(i);
                            preflawInfo.CalFeatures();
                            preflawInfo.imgChannel = defect.imgchannel;
                            preflawInfo.area_rate = (int)((double)((double)temp.Area / (double)regionBase.Area) * 100);
                            defectData.preFlawInfos.Add(preflawInfo);
                            temp.Dispose();
                        }
                    }

                    /****静态数量检测****/
                    int ConnectedRegions1Count = 0;
                    // Count test, active when num1 is positive: only components of at least
                    // num1area pixels are counted. In normal mode more than num1 of them fire;
                    // with num1Reverse, num1 or fewer fire. Example: num1 2, num1area 30 and
                    // components of 10, 40, 50 and 60 pixels give a count of 3, which fires in
                    // normal mode.
                    if (defect.num1 > 0)
                    {
                        HRegion RegionLimit = r1.SelectShape("area", "and", (double)defect.num1area, (double)99999999);
                        ConnectedRegions1Count = (int)RegionLimit.CountObj();

                        //正常逻辑
                        if (ConnectedRegions1Count > defect.num1 && !defect.num1Reverse)
                        {
                            // defectData.area receives the length of the area tuple of r1, that
                            // is, the number of all components in r1, including those under
                            // num1area.
                            HTuple tempArea = (HTuple)r1.RegionFeatures("area");
                            defectData.area = tempArea.TupleLength();
                            defectData.DefectCount = ConnectedRegions1Count;
                            if (AppCfg.Cfg.showMode)
                            {
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "静态个数";
                                HRegion unionRegion = new HRegion();
                                unionRegion = RegionLimit.Union1();
                                // The flaw entry shows the counted components merged into one
                                // region, with the count and their area ratio.
                                flawInfo.hRegion = RegionLimit.Union1();
                                flawInfo.CalFeatures();
                                flawInfo.num = ConnectedRegions1Count;
                                flawInfo.area_rate = (int)((double)((double)unionRegion.Area / (double)regionBase.Area) * 100);
                                flawInfo.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flawInfo);
                                unionRegion.Dispose();
                            }
                            defectData.ProcTime = t.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "静态个数";
                            RegionLimit.Dispose();
                            RegionLimit = null;
                            r1.Dispose();
                            r1 = null;
                            ImageReducedOrigin.Dispose();
                            ImageReducedOrigin = null;
                            tempArea.Dispose();
                            tempArea = null;
                            // A fired test returns at once, so no later static test and no dynamic
                            // test runs for this defect.
                            return true;
                        }
                        // 反转逻辑
                        else if (ConnectedRegions1Count <= defect.num1 && defect.num1Reverse)
                        {
                            // The reverse entry carries only the count and the channel, without a
                            // region.
                            if (AppCfg.Cfg.showMode)
                            {
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "静态个数";
                                flawInfo.num = ConnectedRegions1Count;
                                flawInfo.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flawInfo);
                            }
                            defectData.ProcTime = t.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "静态个数取反";
                            RegionLimit.Dispose();
                            RegionLimit = null;
                            r1.Dispose();
                            r1 = null;
                            ImageReducedOrigin.Dispose();
                            ImageReducedOrigin = null;
                            return true;
                        }
                        RegionLimit.Dispose();
                        RegionLimit = null;
                    }
                    /****静态面积检测****/
                    // 进行区域的连通性提取
                    HRegion ConnectedRegions = new HRegion();
                    HTuple fullResult = new HTuple();
                    int fullResultLength = 0;
                    // Area test: runs when area is positive in normal mode, or zero or more with
                    // areaReverse. Components whose area lies in area to areaUp, both inclusive,
                    // become candidates.
                    if (defect.area > 0 && !defect.areaReverse || (defect.area >= 0 && defect.areaReverse))
                    {
                        // 进行区域的连通性提取
                        ConnectedRegions = r1.Connection();

                        HRegion SelectedConnectedRegions = ConnectedRegions.SelectShape("area", "and", (double)defect.area, (double)defect.areaUp);
                        ConnectedRegions.Dispose();
                        ConnectedRegions = SelectedConnectedRegions;


                        // The candidates then pass through the feature filter, the channel checks,
                        // the space checks and, if enabled, the neighbour check.
                        int ConnectedRegionsCount = (int)ConnectedRegions.CountObj();

                        // 对各个区域进行预处理和下标索引
                        if (ConnectedRegionsCount > 0)
                        {
                            //几何特征选择
                            if (defect.Condition == ConditionType.满足任意一个)
                            {
                                // ConditionType.满足任意一个: a component is kept as soon as one enabled
                                // feature lies inside its bounds, and breakFlag stops a second
                                // match from adding the same index again. With no feature enabled
                                // nothing is kept.
                                for (int i = 1; i <= ConnectedRegionsCount; i++)
                                {
                                    // 创建一个空白图片用于存储分离出来的区域
                                    HRegion extractedRegion = new HRegion();
                                    extractedRegion = ConnectedRegions.SelectObj(i);

                                    HTuple feaTuple = new HTuple();
                                    feaTuple[0] = "area";
                                    feaTuple[1] = "circularity";
                                    feaTuple[2] = "width";
                                    feaTuple[3] = "height";
                                    feaTuple[4] = "roundness";
                                    feaTuple[5] = "compactness";
                                    feaTuple[6] = "convexity";
                                    feaTuple[7] = "rectangularity";
                                    feaTuple[8] = "rect2_len1";
                                    feaTuple[9] = "rect2_len2";
                                    feaTuple[10] = "holes_num";
                                    feaTuple[11] = "area_holes";
                                    feaTuple[12] = "dist_deviation";
                                    feaTuple[13] = "rect2_phi";

                                    // RegionFeatures returns values in the order of feaTuple, so
                                    // fea[1] is circularity and fea[13] is rect2_phi; the indices
                                    // read below must stay in step with that list.
                                    HTuple fea = extractedRegion.RegionFeatures(feaTuple);
                                    double area = (double)(extractedRegion.Area.TupleMax());
                                    double circularity = (double)(fea[1]);
                                    double width = (double)(fea[2]);
                                    double height = (double)(fea[3]);
                                    double roundness = (double)(fea[4]);
                                    double compactness = (double)(fea[5]);
                                    double convexity = (double)(fea[6]);
                                    double rectangularity = (double)(fea[7]);
                                    double rect2_len1 = (double)(fea[8]);
                                    double rect2_len2 = (double)(fea[9]);
                                    // rect2_rate is the ratio of the long to the short half-length
                                    // of the smallest rotated rectangle, so it is at least 1:
                                    // half-lengths 20 and 5 give 4.
                                    double rect2_rate = (rect2_len1 / rect2_len2);
                                    double HolesNum = (double)(fea[10]);
                                    double HoleAreaTotal = (double)(fea[11]);
                                    double Distance_dev = (double)(fea[12]);
                                    double rect2_phi = (double)(fea[13]);
                                    double Length;
                                    // The skeleton's pixel count stands in for the component's
                                    // centre-line length. Example: a bar 40 pixels long and 3 wide
                                    // has a skeleton of roughly 40 pixels.
                                    HRegion Skeleton = extractedRegion.Skeleton();
                                    Length = Skeleton.Area[0].D;
                                    Skeleton.Dispose();
                                    // rect2_phi comes in radians and is converted to degrees, so
                                    // Rect2_angleDown and Rect2_angleUp are in degrees, roughly
                                    // -90 to 90.
                                    rect2_phi = (new HTuple(rect2_phi)).TupleDeg()[0].D;

                                    bool breakFlag = false;

                                    if (!breakFlag && circularity >= defect.CircularityDown && circularity <= defect.CircularityUp && defect.CircularityEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && roundness >= defect.RoundnessDown && roundness <= defect.RoundnessUp && defect.RoundnessEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && compactness >= defect.CompactnessDown && compactness <= defect.CompactnessUp && defect.CompactnessEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && convexity >= defect.ConvextyDown && convexity <= defect.ConvextyUp && defect.ConvextyEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && rectangularity >= defect.RectangularityDown && rectangularity <= defect.RectangularityUp && defect.RectangularityEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && rect2_len1 >= defect.Rect2_len1Down && rect2_len1 <= defect.Rect2_len1Up && defect.Rect2_len1Enable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && rect2_len2 >= defect.Rect2_len2Down && rect2_len2 <= defect.Rect2_len2Up && defect.Rect2_len2Enable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && rect2_rate >= defect.Rect2_rateDown && rect2_rate <= defect.Rect2_rateUp && defect.Rect2_rateEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && HolesNum >= defect.HolenumDown && HolesNum <= defect.HolenumUp && defect.HolenumEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && HoleAreaTotal >= defect.HoleAreaDown && HoleAreaTotal <= defect.HoleAreaUp && defect.HoleAreaEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && Distance_dev >= defect.Dis_devDown && Distance_dev <= defect.Dis_devUp && defect.Dis_devEnabled)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && Length >= defect.SkeletonDown && Length <= defect.SkeletonUp && defect.SkeletonEnabled)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && rect2_phi >= defect.Rect2_angleDown && rect2_phi <= defect.Rect2_angleUp && defect.Rect2_angleEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                }
                                // SelectObj picks the kept components by their 1-based indices,
                                // and Connection turns them back into a component tuple.
                                HRegion AddConnectedRegions = ConnectedRegions.SelectObj(fullResult);
                                ConnectedRegions.Dispose();
                                ConnectedRegions = AddConnectedRegions.Connection();
                                AddConnectedRegions.Dispose();
                            }
                            else if (defect.Condition == ConditionType.满足所有)
                            {
                                // ConditionType.满足所有: a component is kept only when every enabled
                                // feature lies in its bounds, so with no feature enabled every
                                // component is kept. Any other Condition value skips feature
                                // filtering.
                                for (int i = 1; i <= ConnectedRegionsCount; i++)
                                {
                                    // 创建一个空白图片用于存储分离出来的区域
                                    HRegion extractedRegion = new HRegion();
                                    extractedRegion = ConnectedRegions.SelectObj(i);

                                    HTuple feaTuple = new HTuple();
                                    feaTuple[0] = "area";
                                    feaTuple[1] = "circularity";
                                    feaTuple[2] = "width";
                                    feaTuple[3] = "height";
                                    feaTuple[4] = "roundness";
                                    feaTuple[5] = "compactness";
                                    feaTuple[6] = "convexity";
                                    feaTuple[7] = "rectangularity";
                                    feaTuple[8] = "rect2_len1";
                                    feaTuple[9] = "rect2_len2";
                                    feaTuple[10] = "holes_num";
                                    feaTuple[11] = "area_holes";
                                    feaTuple[12] = "dist_deviation";
                                    feaTuple[13] = "rect2_phi";

                                    HTuple fea = extractedRegion.RegionFeatures(feaTuple);
                                    double area = (double)(extractedRegion.Area.TupleMax());
                                    double circularity = (double)(fea[1]);
                                    double width = (double)(fea[2]);
                                    double height = (double)(fea[3]);
                                    double roundness = (double)(fea[4]);
                                    double compactness = (double)(fea[5]);
                                    double convexity = (double)(fea[6]);
                                    double rectangularity = (double)(fea[7]);
                                    double rect2_len1 = (double)(fea[8]);
                                    double rect2_len2 = (double)(fea[9]);
                                    double rect2_rate = (rect2_len1 / rect2_len2);
                                    double HolesNum = (double)(fea[10]);
                                    double HoleAreaTotal = (double)(fea[11]);
                                    double Distance_dev = (double)(fea[12]);
                                    double rect2_phi = (double)(fea[13]);
                                    double Length;
                                    HRegion Skeleton = extractedRegion.Skeleton();
                                    Length = Skeleton.Area[0].D;
                                    Skeleton.Dispose();
                                    rect2_phi = (new HTuple(rect2_phi)).TupleDeg()[0].D;
                                    // Each clause reads 'inside the bounds and enabled, or
                                    // disabled'; the last five clauses omit the Enable inside the
                                    // first half, which gives the same result.
                                    if ((circularity >= defect.CircularityDown && circularity <= defect.CircularityUp && defect.CircularityEnable || !defect.CircularityEnable) &&
                                        (roundness >= defect.RoundnessDown && roundness <= defect.RoundnessUp && defect.RoundnessEnable || !defect.RoundnessEnable) &&
                                        (compactness >= defect.CompactnessDown && compactness <= defect.CompactnessUp && defect.CompactnessEnable || !defect.CompactnessEnable) &&
                                        (convexity >= defect.ConvextyDown && convexity <= defect.ConvextyUp && defect.ConvextyEnable || !defect.ConvextyEnable) &&
                                        (rectangularity >= defect.RectangularityDown && rectangularity <= defect.RectangularityUp && defect.RectangularityEnable || !defect.RectangularityEnable) &&
                                        (rect2_len1 >= defect.Rect2_len1Down && rect2_len1 <= defect.Rect2_len1Up && defect.Rect2_len1Enable || !defect.Rect2_len1Enable) &&
                                        (rect2_len2 >= defect.Rect2_len2Down && rect2_len2 <= defect.Rect2_len2Up && defect.Rect2_len2Enable || !defect.Rect2_len2Enable) &&
                                        (rect2_rate >= defect.Rect2_rateDown && rect2_rate <= defect.Rect2_rateUp && defect.Rect2_rateEnable || !defect.Rect2_rateEnable) &&
                                        (HolesNum >= defect.HolenumDown && HolesNum <= defect.HolenumUp || !defect.HolenumEnable) &&
                                        (HoleAreaTotal >= defect.HoleAreaDown && HoleAreaTotal <= defect.HoleAreaUp || !defect.HoleAreaEnable) &&
                                        (Distance_dev >= defect.Dis_devDown && Distance_dev <= defect.Dis_devUp || !defect.Dis_devEnabled) &&
                                        (Length >= defect.SkeletonDown && Length <= defect.SkeletonUp || !defect.SkeletonEnabled) &&
                                        ((rect2_phi >= defect.Rect2_angleDown && rect2_phi <= defect.Rect2_angleUp) || !defect.Rect2_angleEnable))
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                    }
                                }
                                HRegion AddConnectedRegions = ConnectedRegions.SelectObj(fullResult);
                                ConnectedRegions.Dispose();
                                ConnectedRegions = AddConnectedRegions.Connection();
                                AddConnectedRegions.Dispose();
                            }
                        }
                        //添加映射多判断
                        fullResultLength = (int)ConnectedRegions.CountObj();
                        fullResult = new HTuple();
                        if (fullResultLength > 0)
                        {
                            for (int i = 1; i <= fullResultLength; i++)
                            {
                                // 创建一个空白图片用于存储分离出来的区域
                                HRegion extractedRegion = new HRegion();
                                extractedRegion = ConnectedRegions.SelectObj(i);
                                bool Flag = true;

                                // Channel check 1: active when logicType1 is set, the defect is
                                // not itself on channel 1, and images has at least one entry. It
                                // compares the component's mean in images[0] with the mean of
                                // regionTrans there, using the same 暗, 亮 and 相等 rules as
                                // IsSpaceDefect. Checks 2 to 4 do the same on images[1] to
                                // images[3] and run only while Flag is still true.
                                if (defect.logicType1 > 0 && defect.imgchannel != 1 && Flag && (images.Count >= 1))
                                {
                                    HTuple mean;
                                    HTuple deviation;
                                    mean = extractedRegion.Intensity(images[0], out deviation);

                                    HTuple meanTrans;
                                    HTuple deviationTrans;
                                    meanTrans = regionTrans.Intensity(images[0], out deviationTrans);
                                    switch (defect.logicType1)
                                    {
                                        case LogicType.暗:
                                            // Example: regionTrans mean 120, logicvalue1 15 and a
                                            // component mean of 110: 110 is above 105, so Flag
                                            // becomes false and the later checks are skipped.
                                            if (mean > (meanTrans - defect.logicvalue1))
                                            {
                                               
                                                Flag = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (mean < (meanTrans + defect.logicvalue1))
                                                Flag = false;
                                            break;
                                        case LogicType.相等:
                                            if ((mean < (meanTrans - defect.logicvalue1)) || (mean > (meanTrans + defect.logicvalue1)))
                                                Flag = false;
                                            break;
                                    }
                                }
                                // Channel check 2 uses images[1] and needs at least two images.
                                if (defect.logicType2 > 0 && defect.imgchannel != 2 && Flag && (images.Count >= 2))
                                {
                                    HTuple mean1;
                                    HTuple deviation1;
                                    mean1 = extractedRegion.Intensity(images[1], out deviation1);

                                    HTuple meanTrans1;
                                    HTuple deviationTrans1;
                                    meanTrans1 = regionTrans.Intensity(images[1], out deviationTrans1);
                                    switch (defect.logicType2)
                                    {
                                        case LogicType.暗:
                                            if (mean1 > (meanTrans1 - defect.logicvalue2))
                                            {
                                                
                                                Flag = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (mean1 < (meanTrans1 + defect.logicvalue2))
                                                Flag = false;
                                            break;
                                        case LogicType.相等:
                                            if ((mean1 < (meanTrans1 - defect.logicvalue2)) || (mean1 > (meanTrans1 + defect.logicvalue2)))
                                                Flag = false;
                                            break;
                                    }

                                }

                                // Channel check 3 uses images[2] and needs at least three images.
                                if (defect.logicType3 > 0 && defect.imgchannel != 3 && Flag && (images.Count >= 3))
                                {
                                    HTuple mean2;
                                    HTuple deviation2;
                                    mean2 = extractedRegion.Intensity(images[2], out deviation2);

                                    HTuple meanTrans2;
                                    HTuple deviationTrans2;
                                    meanTrans2 = regionTrans.Intensity(images[2], out deviationTrans2);
                                    switch (defect.logicType3)
                                    {
                                        case LogicType.暗:
                                            if (mean2 > (meanTrans2 - defect.logicvalue3))
                                            {
                                              
                                                Flag = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (mean2 < (meanTrans2 + defect.logicvalue3))
                                                Flag = false;
                                            break;
                                        case LogicType.相等:
                                            if ((mean2 < (meanTrans2 - defect.logicvalue3)) || (mean2 > (meanTrans2 + defect.logicvalue3)))
                                                Flag = false;
                                            break;
                                    }
                                }

                                // Channel check 4 uses images[3] and needs at least four images.
                                if (defect.logicType4 > 0 && defect.imgchannel != 4 && Flag && (images.Count >= 4))
                                {
                                    HTuple mean3;
                                    HTuple deviation3;
                                    mean3 = extractedRegion.Intensity(images[3], out deviation3);

                                    HTuple meanTrans3;
                                    HTuple deviationTrans3;
                                    meanTrans3 = regionTrans.Intensity(images[3], out deviationTrans3);
                                    switch (defect.logicType4)
                                    {
                                        case LogicType.暗:
                                            if (mean3 > (meanTrans3 - defect.logicvalue4))
                                            {
                                             
                                                Flag = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (mean3 < (meanTrans3 + defect.logicvalue4))
                                                Flag = false;
                                            break;
                                        case LogicType.相等:
                                            if ((mean3 < (meanTrans3 - defect.logicvalue4)) || (mean3 > (meanTrans3 + defect.logicvalue4)))
                                                Flag = false;
                                            break;
                                    }
                                }
                                // The space checks run only on a region the channel checks kept.
                                // The first one that holds keeps the region, and if none holds the
                                // result of the last evaluated check decides. imageSpace is a
                                // 1-based index into spaceImages.
                                bool kept = Flag;
                                for (int temp = 0; temp < defect.SpaceLogics.Count; temp++)
                                {
                                    if (kept && defect.SpaceLogics[temp].logicType > 0 && spaceImages != null && spaceImages.Count >= (int)defect.SpaceLogics[temp].imageSpace)
                                    {
                                        Flag = IsSpaceDefect(extractedRegion, regionTrans, defect.SpaceLogics[temp], spaceImages[((int)defect.SpaceLogics[temp].imageSpace) - 1]);
                                        if (Flag)
                                            break;
                                    }
                                }
                                if (Flag)
                                {
                                    fullResult = fullResult.TupleConcat(i);
                                }
                                // Each extracted component is released once its checks are done.
                                if (extractedRegion != null)
                                {
                                    extractedRegion.Dispose();
                                    extractedRegion = null;
                                }
                            }
                            fullResultLength = (int)fullResult.TupleLength();
                        }

                        // Only the components whose index passed the checks remain, and
                        // fullResultLength is now their number.
                        HRegion ConnectedRegionse = ConnectedRegions.SelectObj(fullResult);
                        ConnectedRegions.Dispose();
                        ConnectedRegions = ConnectedRegionse;

                        HRegion NeighborhoodRegions = new HRegion();
                        // NeighborhoodRegions collects the shifted copies tested by the neighbour
                        // check; it starts empty.
                        NeighborhoodRegions.GenEmptyRegion();
                        if (fullResultLength > 0)
                        {
                            if (defect.NeiberEnabled)
                            {
                                // 领域检查
                                regionTrans.SmallestRectangle1(out int rectRow1, out int rectCol1, out int rectRow2, out int rectCol2);
                                // Neighbour check: fullResult is rebuilt from the components whose
                                // shifted copy has a mean gray value in NeiberThreDown to
                                // NeiberThreUp.
                                fullResult = new HTuple();
                                for (int i = 1; i <= fullResultLength; i++)
                                {
                                    //获取区域
                                    HRegion RegionTar = ConnectedRegions.SelectObj(i);
                                    double area1 = RegionTar.AreaCenter(out double row, out double col);
                                    // The distances compare the component centre with the bounding
                                    // box of regionTrans: top and button measure to its first and
                                    // last column, left and right to its first and last row.
                                    double top = Math.Abs(col - rectCol1);
                                    double button = Math.Abs(col - rectCol2);
                                    double left = Math.Abs(row - rectRow1);
                                    double right = Math.Abs(row - rectRow2);
                                    HHomMat2D homMat2D = new HHomMat2D();
                                    // When the centre lies within 10 pixels of an edge, the copy
                                    // is moved OffSetValue pixels further outward across that
                                    // edge; columns are checked before rows and only the first
                                    // match applies. Otherwise the identity transform leaves the
                                    // copy in place. Example: centre column 205, box starting at
                                    // column 200 and OffSetValue 20 move the copy to column 185.
                                    if (top < 10)
                                    {
                                        homMat2D.VectorAngleToRigid(row, col, 0, row, col - defect.OffSetValue, 0);
                                    }
                                    else if (button < 10)
                                    {
                                        homMat2D.VectorAngleToRigid(row, col, 0, row, col + defect.OffSetValue, 0);
                                    }
                                    else if (left < 10)
                                    {
                                        homMat2D.VectorAngleToRigid(row, col, 0, row - defect.OffSetValue, col, 0);
                                    }
                                    else if (right < 10)
                                    {
                                        homMat2D.VectorAngleToRigid(row, col, 0, row + defect.OffSetValue, col, 0);
                                    }

                                    // The copy is sampled in the full image, so its pixels may lie
                                    // outside regionTrans.
                                    HRegion transRegion = RegionTar.AffineTransRegion(homMat2D, "nearest_neighbor");
                                    double mean1, deviation1;
                                    // The mean gray value of the shifted copy in the original
                                    // image decides whether the component stays.
                                    mean1 = transRegion.Intensity(image, out deviation1);
                                    //判断是否位于领域范围内,如果成立则为多余检查则为需检查区域
                                    if (mean1 >= (double)defect.NeiberThreDown && mean1 <= (double)defect.NeiberThreUp)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        HRegion tempRegion = NeighborhoodRegions.ConcatObj(transRegion);
                                        NeighborhoodRegions.Dispose();
                                        NeighborhoodRegions = tempRegion;
                                    }
                                    transRegion.Dispose();
                                    RegionTar.Dispose();
                                }
                                // fullResultLength now counts the components that passed the
                                // neighbour check.
                                fullResultLength = (int)fullResult.TupleLength();
                            }
                        }

                        //经过筛选后的静态检查区域
                        if (fullResultLength > 0 && !defect.areaReverse)
                        {
                            //进行领域检查，如果不领域检查，则直接输出ConnectedRegions
                            if (defect.NeiberEnabled && defect.ShowNeiber)
                            {
                                // With ShowNeiber the reported regions are the shifted copies
                                // instead of the components.
                                ConnectedRegions = NeighborhoodRegions;
                            }

                            //获取领域的面积
                            HTuple RegionAreaT = (HTuple)ConnectedRegions.RegionFeatures("area");

                            if (AppCfg.Cfg.showMode)
                            {
                                // In display mode defectData.area is the largest single component
                                // area and the defect region is their union.
                                defectData.area = (double)RegionAreaT.TupleMax();
                                defectData.DefectRegion = ConnectedRegions.Union1();
                            }

                            for (int i = 1; i <= ConnectedRegions.CountObj(); i++)
                            {
                                if (AppCfg.Cfg.showMode)
                                {
                                    FlawInfo flawInfo = new FlawInfo();
                                    flawInfo.desc = "静态面积";
                                    flawInfo.hRegion = ConnectedRegions.SelectObj(i);
                                    HRegion tempRegion = ConnectedRegions.SelectObj(i);
                                    flawInfo.CalFeatures();
                                    flawInfo.imgChannel = defect.imgchannel;
                                    flawInfo.area_rate = (int)((double)((double)tempRegion.Area / (double)regionBase.Area) * 100);
                                    defectData.flawInfos.Add(flawInfo);
                                    tempRegion.Dispose();
                                    tempRegion = null;
                                }
                            }
                            ImageReducedOrigin.Dispose();
                            ImageReducedOrigin = null;
                            r1.Dispose();
                            r1 = null;
                            // DefectCount is the number of components that passed every check.
                            defectData.DefectCount = fullResultLength;
                            defectData.ProcTime = t.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "静态面积";
                            ConnectedRegions.Dispose();
                            ConnectedRegions = null;
                            RegionAreaT.Dispose();
                            RegionAreaT = null;
                            return true;
                        }
                        else if (fullResultLength == 0 && defect.areaReverse)
                        {
                            // Reverse mode fires when no component survived; the display then
                            // lists every component of r1 with its area ratio.
                            if (AppCfg.Cfg.showMode)
                            {
                                HRegion tempRegion = new HRegion();
                                for (int i = 1, end = (int)r1.CountObj(); i <= end; i++)
                                {
                                    FlawInfo flawInfo = new FlawInfo();
                                    flawInfo.desc = "静态面积取反";
                                    tempRegion.Dispose();
                                    tempRegion = r1.SelectObj(i);
                                    flawInfo.hRegion = tempRegion.Clone();
                                    flawInfo.CalFeatures();
                                    flawInfo.imgChannel = defect.imgchannel;
                                    flawInfo.area_rate = (int)((double)((double)tempRegion.Area / (double)regionBase.Area) * 100);
                                    defectData.flawInfos.Add(flawInfo);
                                }
                                tempRegion.Dispose();
                            }
                            ImageReducedOrigin.Dispose();
                            ImageReducedOrigin = null;
                            r1.Dispose();
                            r1 = null;
                            defectData.DefectCount = fullResultLength;
                            defectData.ProcTime = t.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "静态面积取反";
                            ConnectedRegions.Dispose();
                            ConnectedRegions = null;
                            return true;
                        }
                    }
                    /***静态面积比例***/
                    if (defect.areaScale > 0)
                    {
                        //注意占芯片面积比阈值
                        double areaScaleThreshold = (double)((HTuple)(defect.areaScale / 100) * regionBase.Area);

                        // Area-ratio test: the threshold is areaScale / 100 times regionBase's
                        // area. Components of at least areaScalearea pixels are merged, and the
                        // merged region passes only if its total reaches the threshold, so at most
                        // one region remains.
                        HRegion SelectedConnectedRegions = r1.SelectShape("area", "and", (double)defect.areaScalearea, (double)9999999);
                        HRegion UnionSelectedConnectedRegions = SelectedConnectedRegions.Union1();
                        ConnectedRegions = UnionSelectedConnectedRegions.SelectShape("area", "and", (double)areaScaleThreshold, (double)9999999);
                        // fullResultLength is therefore 0 or 1 here.
                        fullResultLength = (int)ConnectedRegions.CountObj();

                        //添加映射多判断
                        fullResult = new HTuple();
                        // The merged region goes through the same channel and space checks as in
                        // the area test, without feature filtering or the neighbour check.
                        if (fullResultLength > 0)
                        {
                            for (int i = 1; i <= fullResultLength; i++)
                            {
                                // 创建一个空白图片用于存储分离出来的区域
                                HRegion extractedRegion = new HRegion();
                                extractedRegion = ConnectedRegions.SelectObj(i);
                                bool Flag = true;

                                if (defect.logicType1 > 0 && defect.imgchannel != 1 && Flag && (images.Count >= 1))
                                {
                                    HTuple mean;
                                    HTuple deviation;
                                    mean = extractedRegion.Intensity(images[0], out deviation);

                                    HTuple meanTrans;
                                    HTuple deviationTrans;
                                    meanTrans = regionTrans.Intensity(images[0], out deviationTrans);
                                    switch (defect.logicType1)
                                    {
                                        case LogicType.暗:
                                            if (mean > (meanTrans - defect.logicvalue1))
                                            {
                                              
                                                Flag = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (mean < (meanTrans + defect.logicvalue1))
                                                Flag = false;
                                            break;
                                        case LogicType.相等:
                                            if ((mean < (meanTrans - defect.logicvalue1)) || (mean > (meanTrans + defect.logicvalue1)))
                                                Flag = false;
                                            break;
                                    }
                                }
                                if (defect.logicType2 > 0 && defect.imgchannel != 2 && Flag && (images.Count >= 2))
                                {
                                    HTuple mean1;
                                    HTuple deviation1;
                                    mean1 = extractedRegion.Intensity(images[1], out deviation1);

                                    HTuple meanTrans1;
                                    HTuple deviationTrans1;
                                    meanTrans1 = regionTrans.Intensity(images[1], out deviationTrans1);
                                    switch (defect.logicType2)
                                    {
                                        case LogicType.暗:
                                            if (mean1 > (meanTrans1 - defect.logicvalue2))
                                            {
                                                
                                                Flag = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (mean1 < (meanTrans1 + defect.logicvalue2))
                                                Flag = false;
                                            break;
                                        case LogicType.相等:
                                            if ((mean1 < (meanTrans1 - defect.logicvalue2)) || (mean1 > (meanTrans1 + defect.logicvalue2)))
                                                Flag = false;
                                            break;
                                    }

                                }

                                if (defect.logicType3 > 0 && defect.imgchannel != 3 && Flag && (images.Count >= 3))
                                {
                                    HTuple mean2;
                                    HTuple deviation2;
                                    mean2 = extractedRegion.Intensity(images[2], out deviation2);

                                    HTuple meanTrans2;
                                    HTuple deviationTrans2;
                                    meanTrans2 = regionTrans.Intensity(images[2], out deviationTrans2);
                                    switch (defect.logicType3)
                                    {
                                        case LogicType.暗:
                                            if (mean2 > (meanTrans2 - defect.logicvalue3))
                                            {
                                               
                                                Flag = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (mean2 < (meanTrans2 + defect.logicvalue3))
                                                Flag = false;
                                            break;
                                        case LogicType.相等:
                                            if ((mean2 < (meanTrans2 - defect.logicvalue3)) || (mean2 > (meanTrans2 + defect.logicvalue3)))
                                                Flag = false;
                                            break;
                                    }
                                }

                                if (defect.logicType4 > 0 && defect.imgchannel != 4 && Flag && (images.Count >= 4))
                                {
                                    HTuple mean3;
                                    HTuple deviation3;
                                    mean3 = extractedRegion.Intensity(images[3], out deviation3);

                                    HTuple meanTrans3;
                                    HTuple deviationTrans3;
                                    meanTrans3 = regionTrans.Intensity(images[3], out deviationTrans3);
                                    switch (defect.logicType4)
                                    {
                                        case LogicType.暗:
                                            if (mean3 > (meanTrans3 - defect.logicvalue4))
                                            {
                                              
                                                Flag = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (mean3 < (meanTrans3 + defect.logicvalue4))
                                                Flag = false;
                                            break;
                                        case LogicType.相等:
                                            if ((mean3 < (meanTrans3 - defect.logicvalue4)) || (mean3 > (meanTrans3 + defect.logicvalue4)))
                                                Flag = false;
                                            break;
                                    }
                                }
                                bool kept = Flag;
                                for (int temp = 0; temp < defect.SpaceLogics.Count; temp++)
                                {
                                    if (kept && defect.SpaceLogics[temp].logicType > 0 && spaceImages != null && spaceImages.Count >= (int)defect.SpaceLogics[temp].imageSpace)
                                    {
                                        Flag = IsSpaceDefect(extractedRegion, regionTrans, defect.SpaceLogics[temp], spaceImages[((int)defect.SpaceLogics[temp].imageSpace) - 1]);
                                        if (Flag)
                                            break;
                                    }
                                }
                                if (Flag)
                                {
                                    fullResult = fullResult.TupleConcat(i);
                                }
                                if (extractedRegion != null)
                                {
                                    extractedRegion.Dispose();
                                    extractedRegion = null;
                                }
                            }
                            fullResultLength = (int)fullResult.TupleLength();
                        }

                        // Normal mode fires when the merged region passed every check; reverse
                        // mode fires when it did not.
                        if (fullResultLength > 0 && !defect.areaScaleReverse)
                        {
                            // SelectObj keeps the region only if its index survived the checks.
                            HRegion r = ConnectedRegions.SelectObj(fullResult);
                            ConnectedRegions.Dispose();
                            ConnectedRegions = r;

                            HTuple RegionAreaT = (HTuple)ConnectedRegions.RegionFeatures("area");

                            if (AppCfg.Cfg.showMode)
                            {
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "静态面积比例";
                                HRegion temp = ConnectedRegions.Union1();
                                flawInfo.hRegion = ConnectedRegions.Union1();
                                flawInfo.CalFeatures();
                                flawInfo.imgChannel = defect.imgchannel;
                                flawInfo.area_rate = (int)((double)((double)temp.Area / (double)regionBase.Area) * 100);
                                defectData.flawInfos.Add(flawInfo);
                                temp.Dispose();
                                temp = null;
                            }
                            ImageReducedOrigin.Dispose();
                            ImageReducedOrigin = null;
                            r1.Dispose();
                            r1 = null;
                            defectData.DefectCount = fullResultLength;
                            defectData.ProcTime = t.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "静态面积比例";
                            ConnectedRegions.Dispose();
                            ConnectedRegions = null;
                            RegionAreaT.Dispose();
                            RegionAreaT = null;
                            return true;
                        }
                        else if (fullResultLength == 0 && defect.areaScaleReverse)
                        {
                            // The reverse display lists every component of r1.
                            if (AppCfg.Cfg.showMode)
                            {
                                HRegion tempRegion = new HRegion();
                                for (int i = 1, end = (int)r1.CountObj(); i <= end; i++)
                                {
                                    FlawInfo flawInfo = new FlawInfo();
                                    flawInfo.desc = "静态面积比例取反";
                                    tempRegion.Dispose();
                                    tempRegion = r1.SelectObj(i);
                                    flawInfo.hRegion = tempRegion.Clone();
                                    flawInfo.CalFeatures();
                                    flawInfo.imgChannel = defect.imgchannel;
                                    flawInfo.area_rate = (int)((double)((double)tempRegion.Area / (double)regionBase.Area) * 100);
                                    defectData.flawInfos.Add(flawInfo);
                                }
                                tempRegion.Dispose();
                            }
                            ImageReducedOrigin.Dispose();
                            ImageReducedOrigin = null;
                            r1.Dispose();
                            r1 = null;
                            defectData.ProcTime = t.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "静态面积比例取反";
                            ConnectedRegions.Dispose();
                            ConnectedRegions = null;
                            return true;
                        }
                        // Reached only when the ratio test did not fire.
                        SelectedConnectedRegions.Dispose();
                        UnionSelectedConnectedRegions.Dispose();
                    }
                    /****静态面积累加检测***/
                    if (defect.areaAdd > 0)
                    {
                        // Summed-area test: components of at least areaAddarea pixels are merged,
                        // and the merged region fires when its total lies in areaAdd to
                        // areaAddMax. Example: components of 40, 60 and 200 pixels with
                        // areaAddarea 50 merge to 260 pixels, which fires for limits 250 to 1000.
                        HRegion SelectRegion = r1.SelectShape("area", "and", (double)defect.areaAddarea, (double)9999999);
                        ConnectedRegions.Dispose();
                        HRegion RegionTemp = SelectRegion.Union1();
                        ConnectedRegions = RegionTemp.SelectShape("area", "and", (double)defect.areaAdd, (double)defect.areaAddMax);
                        fullResultLength = (int)ConnectedRegions.CountObj();

                        fullResult = new HTuple();
                        if (fullResultLength > 0)
                        {
                            // The feature filter here has no skeleton-length or angle test, unlike
                            // the one in the area test.
                            if (defect.Condition == ConditionType.满足任意一个)
                            {
                                for (int i = 1; i <= fullResultLength; i++)
                                {
                                    // 创建一个空白图片用于存储分离出来的区域
                                    HRegion extractedRegion = new HRegion();
                                    extractedRegion = ConnectedRegions.SelectObj(i);

                                    HTuple feaTuple = new HTuple();
                                    feaTuple[0] = "area";
                                    feaTuple[1] = "circularity";
                                    feaTuple[2] = "width";
                                    feaTuple[3] = "height";
                                    feaTuple[4] = "roundness";
                                    feaTuple[5] = "compactness";
                                    feaTuple[6] = "convexity";
                                    feaTuple[7] = "rectangularity";
                                    feaTuple[8] = "rect2_len1";
                                    feaTuple[9] = "rect2_len2";
                                    feaTuple[10] = "holes_num";
                                    feaTuple[11] = "area_holes";
                                    feaTuple[12] = "dist_deviation";

                                    HTuple fea = extractedRegion.RegionFeatures(feaTuple);
                                    double area = (double)(extractedRegion.Area.TupleMax());
                                    double circularity = (double)(fea[1]);
                                    double width = (double)(fea[2]);
                                    double height = (double)(fea[3]);
                                    double roundness = (double)(fea[4]);
                                    double compactness = (double)(fea[5]);
                                    double convexity = (double)(fea[6]);
                                    double rectangularity = (double)(fea[7]);
                                    double rect2_len1 = (double)(fea[8]);
                                    double rect2_len2 = (double)(fea[9]);
                                    double rect2_rate = (rect2_len1 / rect2_len2);
                                    double HolesNum = (double)(fea[10]);
                                    double HoleAreaTotal = (double)(fea[11]);
                                    double Distance_dev = (double)(fea[12]);
                                    bool breakFlag = false;

                                    if (!breakFlag && circularity >= defect.CircularityDown && circularity <= defect.CircularityUp && defect.CircularityEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && roundness >= defect.RoundnessDown && roundness <= defect.RoundnessUp && defect.RoundnessEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && compactness >= defect.CompactnessDown && compactness <= defect.CompactnessUp && defect.CompactnessEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && convexity >= defect.ConvextyDown && convexity <= defect.ConvextyUp && defect.ConvextyEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && rectangularity >= defect.RectangularityDown && rectangularity <= defect.RectangularityUp && defect.RectangularityEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && rect2_len1 >= defect.Rect2_len1Down && rect2_len1 <= defect.Rect2_len1Up && defect.Rect2_len1Enable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && rect2_len2 >= defect.Rect2_len2Down && rect2_len2 <= defect.Rect2_len2Up && defect.Rect2_len2Enable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && rect2_rate >= defect.Rect2_rateDown && rect2_rate <= defect.Rect2_rateUp && defect.Rect2_rateEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && HolesNum >= defect.HolenumDown && HolesNum <= defect.HolenumUp && defect.HolenumEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && HoleAreaTotal >= defect.HoleAreaDown && HoleAreaTotal <= defect.HoleAreaUp && defect.HoleAreaEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && Distance_dev >= defect.Dis_devDown && Distance_dev <= defect.Dis_devUp && defect.Dis_devEnabled)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                }
                                // The kept region is split into components again.
                                ConnectedRegions = ConnectedRegions.SelectObj(fullResult).Connection();
                            }
                            else if (defect.Condition == ConditionType.满足所有)
                            {
                                for (int i = 1; i <= fullResultLength; i++)
                                {
                                    // 创建一个空白图片用于存储分离出来的区域
                                    HRegion extractedRegion = new HRegion();
                                    extractedRegion = ConnectedRegions.SelectObj(i);

                                    HTuple feaTuple = new HTuple();
                                    feaTuple[0] = "area";
                                    feaTuple[1] = "circularity";
                                    feaTuple[2] = "width";
                                    feaTuple[3] = "height";
                                    feaTuple[4] = "roundness";
                                    feaTuple[5] = "compactness";
                                    feaTuple[6] = "convexity";
                                    feaTuple[7] = "rectangularity";
                                    feaTuple[8] = "rect2_len1";
                                    feaTuple[9] = "rect2_len2";
                                    feaTuple[10] = "holes_num";
                                    feaTuple[11] = "area_holes";
                                    feaTuple[12] = "dist_deviation";

                                    HTuple fea = extractedRegion.RegionFeatures(feaTuple);
                                    double area = (double)(extractedRegion.Area.TupleMax());
                                    double circularity = (double)(fea[1]);
                                    double width = (double)(fea[2]);
                                    double height = (double)(fea[3]);
                                    double roundness = (double)(fea[4]);
                                    double compactness = (double)(fea[5]);
                                    double convexity = (double)(fea[6]);
                                    double rectangularity = (double)(fea[7]);
                                    double rect2_len1 = (double)(fea[8]);
                                    double rect2_len2 = (double)(fea[9]);
                                    double rect2_rate = (rect2_len1 / rect2_len2);
                                    double HolesNum = (double)(fea[10]);
                                    double HoleAreaTotal = (double)(fea[11]);
                                    double Distance_dev = (double)(fea[12]);

                                    if ((circularity >= defect.CircularityDown && circularity <= defect.CircularityUp && defect.CircularityEnable || !defect.CircularityEnable) &&
                                        (roundness >= defect.RoundnessDown && roundness <= defect.RoundnessUp && defect.RoundnessEnable || !defect.RoundnessEnable) &&
                                        (compactness >= defect.CompactnessDown && compactness <= defect.CompactnessUp && defect.CompactnessEnable || !defect.CompactnessEnable) &&
                                        (convexity >= defect.ConvextyDown && convexity <= defect.ConvextyUp && defect.ConvextyEnable || !defect.ConvextyEnable) &&
                                        (rectangularity >= defect.RectangularityDown && rectangularity <= defect.RectangularityUp && defect.RectangularityEnable || !defect.RectangularityEnable) &&
                                        (rect2_len1 >= defect.Rect2_len1Down && rect2_len1 <= defect.Rect2_len1Up && defect.Rect2_len1Enable || !defect.Rect2_len1Enable) &&
                                        (rect2_len2 >= defect.Rect2_len2Down && rect2_len2 <= defect.Rect2_len2Up && defect.Rect2_len2Enable || !defect.Rect2_len2Enable) &&
                                        (rect2_rate >= defect.Rect2_rateDown && rect2_rate <= defect.Rect2_rateUp && defect.Rect2_rateEnable || !defect.Rect2_rateEnable) &&
                                        (HolesNum >= defect.HolenumDown && HolesNum <= defect.HolenumUp || !defect.HolenumEnable) &&
                                        (HoleAreaTotal >= defect.HoleAreaDown && HoleAreaTotal <= defect.HoleAreaUp || !defect.HoleAreaEnable) &&
                                        (Distance_dev >= defect.Dis_devDown && Distance_dev <= defect.Dis_devUp || !defect.Dis_devEnabled))
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                    }
                                }
                                ConnectedRegions = ConnectedRegions.SelectObj(fullResult);
                            }
                        }

                        // The count after feature filtering decides whether the channel and space
                        // checks run.
                        fullResultLength = (int)ConnectedRegions.CountObj();
                        if (fullResultLength > 0)
                        {
                            //添加映射多判断
                            fullResult = new HTuple();
                            for (int i = 1; i <= fullResultLength; i++)
                            {
                                // 创建一个空白图片用于存储分离出来的区域
                                HRegion extractedRegion = new HRegion();
                                extractedRegion = ConnectedRegions.SelectObj(i);
                                bool Flag = true;

                                if (defect.logicType1 > 0 && defect.imgchannel != 1 && Flag && (images.Count >= 1))
                                {
                                    HTuple mean;
                                    HTuple deviation;
                                    mean = extractedRegion.Intensity(images[0], out deviation);

                                    HTuple meanTrans;
                                    HTuple deviationTrans;
                                    meanTrans = regionTrans.Intensity(images[0], out deviationTrans);
                                    switch (defect.logicType1)
                                    {
                                        case LogicType.暗:
                                            if (mean > (meanTrans - defect.logicvalue1))
                                            {
                                               
                                                Flag = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (mean < (meanTrans + defect.logicvalue1))
                                                Flag = false;
                                            break;
                                        case LogicType.相等:
                                            if ((mean < (meanTrans - defect.logicvalue1)) || (mean > (meanTrans + defect.logicvalue1)))
                                                Flag = false;
                                            break;
                                    }
                                }
                                if (defect.logicType2 > 0 && defect.imgchannel != 2 && Flag && (images.Count >= 2))
                                {
                                    HTuple mean1;
                                    HTuple deviation1;
                                    mean1 = extractedRegion.Intensity(images[1], out deviation1);

                                    HTuple meanTrans1;
                                    HTuple deviationTrans1;
                                    meanTrans1 = regionTrans.Intensity(images[1], out deviationTrans1);
                                    switch (defect.logicType2)
                                    {
                                        case LogicType.暗:
                                            if (mean1 > (meanTrans1 - defect.logicvalue2))
                                            {
                                               
                                                Flag = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (mean1 < (meanTrans1 + defect.logicvalue2))
                                                Flag = false;
                                            break;
                                        case LogicType.相等:
                                            if ((mean1 < (meanTrans1 - defect.logicvalue2)) || (mean1 > (meanTrans1 + defect.logicvalue2)))
                                                Flag = false;
                                            break;
                                    }

                                }

                                if (defect.logicType3 > 0 && defect.imgchannel != 3 && Flag && (images.Count >= 3))
                                {
                                    HTuple mean2;
                                    HTuple deviation2;
                                    mean2 = extractedRegion.Intensity(images[2], out deviation2);

                                    HTuple meanTrans2;
                                    HTuple deviationTrans2;
                                    meanTrans2 = regionTrans.Intensity(images[2], out deviationTrans2);
                                    switch (defect.logicType3)
                                    {
                                        case LogicType.暗:
                                            if (mean2 > (meanTrans2 - defect.logicvalue3))
                                            {
                                               
                                                Flag = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (mean2 < (meanTrans2 + defect.logicvalue3))
                                                Flag = false;
                                            break;
                                        case LogicType.相等:
                                            if ((mean2 < (meanTrans2 - defect.logicvalue3)) || (mean2 > (meanTrans2 + defect.logicvalue3)))
                                                Flag = false;
                                            break;
                                    }
                                }

                                if (defect.logicType4 > 0 && defect.imgchannel != 4 && Flag && (images.Count >= 4))
                                {
                                    HTuple mean3;
                                    HTuple deviation3;
                                    mean3 = extractedRegion.Intensity(images[3], out deviation3);

                                    HTuple meanTrans3;
                                    HTuple deviationTrans3;
                                    meanTrans3 = regionTrans.Intensity(images[3], out deviationTrans3);
                                    switch (defect.logicType4)
                                    {
                                        case LogicType.暗:
                                            if (mean3 > (meanTrans3 - defect.logicvalue4))
                                            {
                                              
                                                Flag = false;
                                            }
                                            break;
                                        case LogicType.亮:
                                            if (mean3 < (meanTrans3 + defect.logicvalue4))
                                                Flag = false;
                                            break;
                                        case LogicType.相等:
                                            if ((mean3 < (meanTrans3 - defect.logicvalue4)) || (mean3 > (meanTrans3 + defect.logicvalue4)))
                                                Flag = false;
                                            break;
                                    }
                                }
                                bool kept = Flag;
                                for (int temp = 0; temp < defect.SpaceLogics.Count; temp++)
                                {
                                    if (kept && defect.SpaceLogics[temp].logicType > 0 && spaceImages != null && spaceImages.Count >= (int)defect.SpaceLogics[temp].imageSpace)
                                    {
                                        Flag = IsSpaceDefect(extractedRegion, regionTrans, defect.SpaceLogics[temp], spaceImages[((int)defect.SpaceLogics[temp].imageSpace) - 1]);
                                        if (Flag)
                                            break;
                                    }
                                }
                                if (Flag)
                                {
                                    fullResult = fullResult.TupleConcat(i);
                                }
                                if (extractedRegion != null)
                                {
                                    extractedRegion.Dispose();
                                    extractedRegion = null;
                                }
                            }
                            fullResultLength = (int)fullResult.TupleLength();
                        }

                        // Normal mode fires with a surviving region; reverse mode fires when none
                        // survived.
                        if (fullResultLength > 0 && !defect.areaAddReverse)
                        {
                            ConnectedRegions = ConnectedRegions.SelectObj(fullResult);
                            HTuple RegionAreaT = (HTuple)ConnectedRegions.RegionFeatures("area");

                            if (AppCfg.Cfg.showMode)
                            {
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "静态面积累加";
                                HRegion temp = ConnectedRegions.Union1();
                                // The flaw entry holds a clone of the region tuple, while
                                // area_rate uses their union.
                                flawInfo.hRegion = ConnectedRegions.Clone();
                                flawInfo.CalFeatures();
                                flawInfo.imgChannel = defect.imgchannel;
                                flawInfo.area_rate = (int)((double)((double)temp.Area / (double)regionBase.Area) * 100);
                                defectData.flawInfos.Add(flawInfo);
                                temp.Dispose();
                                temp = null;
                            }
                            ImageReducedOrigin.Dispose();
                            ImageReducedOrigin = null;
                            r1.Dispose();
                            r1 = null;
                            defectData.DefectCount = fullResultLength;
                            defectData.ProcTime = t.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "静态面积累加";
                            ConnectedRegions.Dispose();
                            ConnectedRegions = null;
                            RegionAreaT.Dispose();
                            RegionAreaT = null;
                            return true;
                        }
                        else if (fullResultLength == 0 && defect.areaAddReverse)
                        {
                            if (AppCfg.Cfg.showMode)
                            {
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "静态面积累加取反";
                                HRegion temp = ConnectedRegions.Union1();
                                flawInfo.hRegion = ConnectedRegions.Clone();
                                flawInfo.CalFeatures();
                                flawInfo.imgChannel = defect.imgchannel;
                                flawInfo.area_rate = (int)((double)((double)temp.Area / (double)regionBase.Area) * 100);
                                defectData.flawInfos.Add(flawInfo);
                                temp.Dispose();
                            }
                            ImageReducedOrigin.Dispose();
                            ImageReducedOrigin = null;
                            r1.Dispose();
                            r1 = null;
                            defectData.ProcTime = t.GetTime();
                            defectData.Found = true;
                            defectData.funtype = "静态面积累加取反";
                            ConnectedRegions.Dispose();
                            ConnectedRegions = null;
                            return true;
                        }
                        RegionTemp.Dispose();
                        SelectRegion.Dispose();
                    }
                    // End of the static stage without a fired test: its regions are released
                    // before the dynamic stage.
                    r1.Dispose();
                    r1 = null;
                    ConnectedRegions.Dispose();
                    ConnectedRegions = null;
                }

                /******************************动态检测*********************************/
                if (defect.funenable)
                {
                    // All four filter images and both regions are created empty up front, so the
                    // shared cleanup can dispose them whichever FunType ran.
                    HImage ImageMean = new HImage(), ImageMedian = new HImage();
                    HImage ImageGrayOpening = new HImage(), ImageGrayClosing = new HImage();
                    HRegion ConnectedRegions = new HRegion();
                    HRegion r1 = new HRegion();

                    // Each FunType builds r1 from the reduced image: Mean, Median and Gray compare
                    // against a filtered reference, Standard uses a local variance threshold, and
                    // Average a global one.
                    switch (defect.funtype)
                    {
                        case FunType.Mean:
                            // Mean: a matrixwidth by matrixheight mean filter; DynThreshold
                            // compares it pixel by pixel with the reduced image, using offset
                            // threfun and the polarity in what.
                            ImageMean = ImageReducedOrigin.MeanImage(defect.matrixwidth, defect.matrixheight);
                            r1 = ImageMean.DynThreshold(ImageReducedOrigin, (double)defect.threfun, what);
                            break;
                        case FunType.Median:
                            // Median: the same comparison against a median-filtered image with the
                            // same mask size.
                            ImageMedian = ImageReducedOrigin.MedianRect(defect.matrixwidth, defect.matrixheight);
                            r1 = ImageMedian.DynThreshold(ImageReducedOrigin, (double)defect.threfun, what);
                            break;
                        case FunType.Gray:
                            //动态阈值与灰度形态学处理后的图像进行比较
                            if (what == "dark")
                            {
                                // Gray with 'dark': erosion then dilation is a gray opening, which
                                // removes small bright structures from the reference.
                                ImageGrayOpening = ImageReducedOrigin.GrayErosionRect(defect.matrixwidth, defect.matrixheight);
                                ImageMean = ImageGrayOpening.GrayDilationRect(defect.matrixwidth, defect.matrixheight);
                            }
                            else
                            {
                                // Gray with 'light': dilation then erosion is a gray closing,
                                // which removes small dark structures from the reference.
                                ImageGrayClosing = ImageReducedOrigin.GrayDilationRect(defect.matrixwidth, defect.matrixheight);
                                ImageMean = ImageGrayClosing.GrayErosionRect(defect.matrixwidth, defect.matrixheight);
                            }

                            r1 = ImageMean.DynThreshold(ImageReducedOrigin, (double)defect.threfun, what);
                            break;
                        case FunType.Standard:
                            {
                                // Standard: VarThreshold needs neighbours around each pixel, so a
                                // 10-pixel band around regionTrans is temporarily filled with
                                // regionTrans's mean gray value, and local statistics near the
                                // edge then see that mean instead of the surrounding image.
                                HRegion rd, rde;
                                rd = regionTrans.DilationCircle((double)10);
                                rde = rd.Difference(regionTrans);
                                double meantr, deviationtr;
                                meantr = regionTrans.Intensity(image, out deviationtr);
                                HImage ImagesThred = image.ReduceDomain(rd);

                                HTuple pointRow, pointCol, oldValue;
                                rde.GetRegionPoints(out pointRow, out pointCol);
                                oldValue = null;
                                bool flag = false;
                                // The band is written only when all its points lie inside the
                                // image: maximum row below the height, maximum column below the
                                // width and both minima at 0 or more.
                                if ((int)((new HTuple(pointRow.TupleLength())).TupleGreater(-1)) != 0 && (int)((new HTuple(pointRow.TupleMax())).TupleLess(
                                    imgHeight)) != 0 && (int)((new HTuple(pointCol.TupleMax())).TupleLess(imgWidth)) != 0 && (int)((new HTuple(pointRow.TupleMin()
                                    )).TupleGreater(-1)) != 0 && (int)((new HTuple(pointCol.TupleMin())).TupleGreater(-1)) != 0)
                                {
                                    // Writing into ImagesThred can change the pixels of image as
                                    // well, since ReduceDomain does not copy the pixel data; the
                                    // old values are therefore saved first and written back after
                                    // thresholding.
                                    oldValue = image.GetGrayval(pointRow, pointCol);
                                    int temNum1 = pointRow.TupleLength();
                                    HTuple MeanAffine = new HTuple();
                                    // One copy of the mean per band pixel: a band of 1200 pixels
                                    // gets 1200 entries of meantr.
                                    MeanAffine = HTuple.TupleGenConst((HTuple)temNum1, (HTuple)meantr);
                                    ImagesThred.SetGrayval(pointRow, pointCol, MeanAffine);
                                    flag = true;
                                }
                                HImage reducedImage = ImagesThred.ReduceDomain(regionTrans);
                                // VarThreshold uses a matrixwidth by matrixheight window, a
                                // deviation factor of 0.8 and an absolute threshold of threfun on
                                // the region-only view of the patched image.
                                r1 = reducedImage.VarThreshold(defect.matrixwidth, defect.matrixheight, (double)0.8, (double)defect.threfun, what);

                                if (flag)
                                    ImagesThred.SetGrayval(pointRow, pointCol, oldValue);
                                rd.Dispose();
                                rd = null;
                                rde.Dispose();
                                rde = null;
                                ImagesThred.Dispose();
                                ImagesThred = null;
                                reducedImage.Dispose();
                                reducedImage = null;
                            }
                            break;
                        case FunType.Average:
                            {
                                // Average: a global threshold relative to regionTrans's mean. Dark
                                // keeps 0 to mean minus threfun, with the upper bound raised to 1
                                // if it falls to 0 or below; light keeps mean plus threfun to 255,
                                // capped at 255. Example: mean 140 and threfun 30 give 0 to 110
                                // for dark and 170 to 255 for light.
                                double meanr, deviationr;
                                meanr = regionTrans.Intensity(image, out deviationr);
                                HImage ImageTemp = image.ReduceDomain(regionTrans);
                                double up = 0;
                                double down = 255;
                                if (defect.contrast == DefectContrast.暗瑕疵)
                                {
                                    up = 0;
                                    down = meanr - defect.threfun;
                                    if (down <= 0)
                                        down = 1;
                                }
                                else
                                {
                                    down = 255;
                                    up = meanr + defect.threfun;
                                    if (up >= 255)
                                        up = 255;
                                }
                                // up is passed as the lower bound and down as the upper bound.
                                r1 = ImageTemp.Threshold(up, down);
                                ImageTemp.Dispose();
                                ImageTemp = null;
                            }
                            break;
                    }

                    // 是否填充小孔
                    if (defect.closevalue > 0)
                    {
                        // The same closing, opening and component split as in the static stage
                        // follow, using closevalue and openvalue.
                        HRegion r2 = r1.ClosingCircle(defect.closevalue);
                        r1.Dispose();
                        r1 = r2;
                    }

                    // 是否去掉小区域
                    if (defect.openvalue > 0)
                    {
                        HRegion r2 = r1.OpeningCircle(defect.openvalue);
                        r1.Dispose();
                        r1 = r2;
                    }

                    // 形态学开闭运算
                    // 对阈值分割结果进行 connection 分析，提取区域
                    HRegion r3 = r1.Connection();
                    r1.Dispose();
                    r1 = r3;

                    // 如果需要缩小检测范围，使用原始图像进行腐蚀
                    // 缩小区域   边缘一般较亮 
                    if (defect.erovalue2 > 0)
                    {
                        //检查范围缩小
                        HRegion ErosionCircle = regionTrans.ErosionCircle(defect.erovalue2 + 0.5);
                        if (AppCfg.Cfg.showMode)
                            defectData.TransRegionEro = ErosionCircle;
                        // erovalue2 shrinks regionTrans for the dynamic result, separately from
                        // erovalue1 of the static stage.
                        HRegion r2 = r1.Intersection(ErosionCircle);
                        r1.Dispose();
                        r1 = r2.Connection();
                        r2.Dispose();
                    }

                    if (AppCfg.Cfg.showMode)
                    {
                        // One preview entry per dynamic component, tagged dynamic, with area_rate
                        // computed as in the static stage.
                        for (int i = 1; i <= r1.CountObj(); i++)
                        {
                            PreFlawInfo preflawInfo = new PreFlawInfo();
                            preflawInfo.desc = "动态";
                            HRegion temp = r1.SelectObj(i);
                            preflawInfo.hRegion = r1.SelectObj(i);
                            preflawInfo.CalFeatures();
                            preflawInfo.imgChannel = defect.imgchannel;
                            preflawInfo.area_rate = (int)((double)((double)temp.Area / (double)regionBase.Area) * 100);
                            defectData.preFlawInfos.Add(preflawInfo);
                            temp.Dispose();
                        }
                    }

                    int ConnectedRegions1Count = 0;
                    if (defect.num2 > 0)
                    {
                        // Dynamic count test: components of at least num2area pixels are counted,
                        // and more than num2 of them fire. There is no reverse mode here.
                        HRegion ConnectedRegions2 = r1.SelectShape("area", "and", (double)defect.num2area, (double)9999999);
                        ConnectedRegions1Count = (int)ConnectedRegions2.CountObj();
                        if (ConnectedRegions1Count > defect.num2)
                        {
                            HTuple RegionAreaT = (HTuple)ConnectedRegions2.RegionFeatures("area");
                            // defectData.area receives the number of counted components.
                            defectData.area = RegionAreaT.TupleLength();
                            defectData.DefectCount = ConnectedRegions1Count;
                            if (AppCfg.Cfg.showMode)
                            {
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "动态个数";
                                flawInfo.hRegion = ConnectedRegions2.Clone();
                                flawInfo.CalFeatures();
                                flawInfo.num = ConnectedRegions1Count;
                                flawInfo.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flawInfo);
                            }

                            defectData.Found = true;
                            defectData.funtype = "动态个数";
                            ImageReducedOrigin.Dispose();
                            ImageReducedOrigin = null;

                            ImageMean.Dispose();
                            ImageMean = null;
                            ImageMedian.Dispose();
                            ImageMedian = null;
                            ImageGrayOpening.Dispose();
                            ImageGrayOpening = null;
                            ImageGrayClosing.Dispose();
                            ImageGrayClosing = null;
                            r1.Dispose();
                            r1 = null;
                            ConnectedRegions2.Dispose();
                            ConnectedRegions2 = null; RegionAreaT.Dispose();
                            RegionAreaT = null;
                            return true;
                        }
                        // Not fired: the selection is released and the area test follows.
                        ConnectedRegions2.Dispose();
                        ConnectedRegions2 = null;
                    }

                    /***动态面积检测***/
                    // 进行区域的连通性提取
                    ConnectedRegions = new HRegion();
                    HTuple fullResult = new HTuple();
                    if (defect.areafun > 0)
                    {
                        // Dynamic area test: components of areafun pixels or more, with no upper
                        // limit, then the same feature filter as the static stage without skeleton
                        // and angle tests. This stage has no channel, space or neighbour checks.
                        ConnectedRegions = r1.SelectShape("area", "and", defect.areafun, (double)9999999);
                        int ConnectedRegionsCount = (int)ConnectedRegions.CountObj();

                        // 进行区域的连通性提取
                        if (ConnectedRegionsCount > 0)
                        {
                            if (defect.Condition == ConditionType.满足任意一个)
                            {
                                for (int i = 1; i <= ConnectedRegionsCount; i++)
                                {
                                    // 创建一个空白图片用于存储分离出来的区域
                                    HRegion extractedRegion = new HRegion();
                                    extractedRegion = ConnectedRegions.SelectObj(i);

                                    HTuple feaTuple = new HTuple();
                                    feaTuple[0] = "area";
                                    feaTuple[1] = "circularity";
                                    feaTuple[2] = "width";
                                    feaTuple[3] = "height";
                                    feaTuple[4] = "roundness";
                                    feaTuple[5] = "compactness";
                                    feaTuple[6] = "convexity";
                                    feaTuple[7] = "rectangularity";
                                    feaTuple[8] = "rect2_len1";
                                    feaTuple[9] = "rect2_len2";
                                    feaTuple[10] = "holes_num";
                                    feaTuple[11] = "area_holes";
                                    feaTuple[12] = "dist_deviation";

                                    HTuple fea = extractedRegion.RegionFeatures(feaTuple);
                                    double area = (double)(extractedRegion.Area.TupleMax());
                                    double circularity = (double)(fea[1]);
                                    double width = (double)(fea[2]);
                                    double height = (double)(fea[3]);
                                    double roundness = (double)(fea[4]);
                                    double compactness = (double)(fea[5]);
                                    double convexity = (double)(fea[6]);
                                    double rectangularity = (double)(fea[7]);
                                    double rect2_len1 = (double)(fea[8]);
                                    double rect2_len2 = (double)(fea[9]);
                                    double rect2_rate = (rect2_len1 / rect2_len2);
                                    double HolesNum = (double)(fea[10]);
                                    double HoleAreaTotal = (double)(fea[11]);
                                    double Distance_dev = (double)(fea[12]);
                                    bool breakFlag = false;

                                    if (!breakFlag && circularity >= defect.CircularityDown && circularity <= defect.CircularityUp && defect.CircularityEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && roundness >= defect.RoundnessDown && roundness <= defect.RoundnessUp && defect.RoundnessEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && compactness >= defect.CompactnessDown && compactness <= defect.CompactnessUp && defect.CompactnessEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && convexity >= defect.ConvextyDown && convexity <= defect.ConvextyUp && defect.ConvextyEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && rectangularity >= defect.RectangularityDown && rectangularity <= defect.RectangularityUp && defect.RectangularityEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && rect2_len1 >= defect.Rect2_len1Down && rect2_len1 <= defect.Rect2_len1Up && defect.Rect2_len1Enable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && rect2_len2 >= defect.Rect2_len2Down && rect2_len2 <= defect.Rect2_len2Up && defect.Rect2_len2Enable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && rect2_rate >= defect.Rect2_rateDown && rect2_rate <= defect.Rect2_rateUp && defect.Rect2_rateEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && HolesNum >= defect.HolenumDown && HolesNum <= defect.HolenumUp && defect.HolenumEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && HoleAreaTotal >= defect.HoleAreaDown && HoleAreaTotal <= defect.HoleAreaUp && defect.HoleAreaEnable)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                    if (!breakFlag && Distance_dev >= defect.Dis_devDown && Distance_dev <= defect.Dis_devUp && defect.Dis_devEnabled)
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                        breakFlag = true;
                                    }
                                }
                                ConnectedRegions = ConnectedRegions.SelectObj(fullResult).Connection();
                            }
                            else if (defect.Condition == ConditionType.满足所有)
                            {
                                for (int i = 1; i <= ConnectedRegionsCount; i++)
                                {
                                    // 创建一个空白图片用于存储分离出来的区域
                                    HRegion extractedRegion = new HRegion();
                                    extractedRegion = ConnectedRegions.SelectObj(i);

                                    HTuple feaTuple = new HTuple();
                                    feaTuple[0] = "area";
                                    feaTuple[1] = "circularity";
                                    feaTuple[2] = "width";
                                    feaTuple[3] = "height";
                                    feaTuple[4] = "roundness";
                                    feaTuple[5] = "compactness";
                                    feaTuple[6] = "convexity";
                                    feaTuple[7] = "rectangularity";
                                    feaTuple[8] = "rect2_len1";
                                    feaTuple[9] = "rect2_len2";
                                    feaTuple[10] = "holes_num";
                                    feaTuple[11] = "area_holes";
                                    feaTuple[12] = "dist_deviation";

                                    HTuple fea = extractedRegion.RegionFeatures(feaTuple);
                                    double area = (double)(extractedRegion.Area.TupleMax());
                                    double circularity = (double)(fea[1]);
                                    double width = (double)(fea[2]);
                                    double height = (double)(fea[3]);
                                    double roundness = (double)(fea[4]);
                                    double compactness = (double)(fea[5]);
                                    double convexity = (double)(fea[6]);
                                    double rectangularity = (double)(fea[7]);
                                    double rect2_len1 = (double)(fea[8]);
                                    double rect2_len2 = (double)(fea[9]);
                                    double rect2_rate = (rect2_len1 / rect2_len2);
                                    double HolesNum = (double)(fea[10]);
                                    double HoleAreaTotal = (double)(fea[11]);
                                    double Distance_dev = (double)(fea[12]);
                                    if ((circularity >= defect.CircularityDown && circularity <= defect.CircularityUp && defect.CircularityEnable || !defect.CircularityEnable) &&
                                        (roundness >= defect.RoundnessDown && roundness <= defect.RoundnessUp && defect.RoundnessEnable || !defect.RoundnessEnable) &&
                                        (compactness >= defect.CompactnessDown && compactness <= defect.CompactnessUp && defect.CompactnessEnable || !defect.CompactnessEnable) &&
                                        (convexity >= defect.ConvextyDown && convexity <= defect.ConvextyUp && defect.ConvextyEnable || !defect.ConvextyEnable) &&
                                        (rectangularity >= defect.RectangularityDown && rectangularity <= defect.RectangularityUp && defect.RectangularityEnable || !defect.RectangularityEnable) &&
                                        (rect2_len1 >= defect.Rect2_len1Down && rect2_len1 <= defect.Rect2_len1Up && defect.Rect2_len1Enable || !defect.Rect2_len1Enable) &&
                                        (rect2_len2 >= defect.Rect2_len2Down && rect2_len2 <= defect.Rect2_len2Up && defect.Rect2_len2Enable || !defect.Rect2_len2Enable) &&
                                        (rect2_rate >= defect.Rect2_rateDown && rect2_rate <= defect.Rect2_rateUp && defect.Rect2_rateEnable || !defect.Rect2_rateEnable) &&
                                        (HolesNum >= defect.HolenumDown && HolesNum <= defect.HolenumUp || !defect.HolenumEnable) &&
                                        (HoleAreaTotal >= defect.HoleAreaDown && HoleAreaTotal <= defect.HoleAreaUp || !defect.HoleAreaEnable) &&
                                        (Distance_dev >= defect.Dis_devDown && Distance_dev <= defect.Dis_devUp || !defect.Dis_devEnabled))
                                    {
                                        fullResult = fullResult.TupleConcat(i);
                                    }
                                }
                                ConnectedRegions = ConnectedRegions.SelectObj(fullResult).Connection();
                            }
                        }
                        // The count after feature filtering; any remaining component fires.
                        ConnectedRegionsCount = (int)ConnectedRegions.CountObj();

                        if (ConnectedRegionsCount > 0)
                        {
                            HTuple RegionAreaT = (HTuple)ConnectedRegions.RegionFeatures("area");

                            if (AppCfg.Cfg.showMode)
                            {
                                // In display mode defectData.area is the largest component area
                                // and the defect region their union.
                                defectData.area = (double)RegionAreaT.TupleMax();
                                defectData.DefectRegion = ConnectedRegions.Union1();
                            }

                            for (int i = 1; i <= ConnectedRegions.CountObj(); i++)
                            {
                                if (AppCfg.Cfg.showMode)
                                {
                                    FlawInfo flawInfo = new FlawInfo();
                                    flawInfo.desc = "动态面积";
                                    HRegion temp = ConnectedRegions.SelectObj(i);
                                    flawInfo.hRegion = ConnectedRegions.SelectObj(i);
                                    flawInfo.CalFeatures();
                                    flawInfo.imgChannel = defect.imgchannel;
                                    flawInfo.area_rate = (int)((double)((double)temp.Area / (double)regionBase.Area) * 100);
                                    defectData.flawInfos.Add(flawInfo);
                                    temp.Dispose();
                                }
                            }

                            defectData.DefectCount = ConnectedRegionsCount;
                            defectData.Found = true;
                            defectData.funtype = "动态面积";
                            ImageReducedOrigin.Dispose();
                            ImageReducedOrigin = null;
                            ConnectedRegions.Dispose();
                            ConnectedRegions = null;
                            ImageMean.Dispose();
                            ImageMean = null;
                            ImageMedian.Dispose();
                            ImageMedian = null;
                            ImageGrayOpening.Dispose();
                            ImageGrayOpening = null;
                            ImageGrayClosing.Dispose();
                            ImageGrayClosing = null;
                            r1.Dispose();
                            r1 = null;
                            RegionAreaT.Dispose();
                            RegionAreaT = null;
                            return true;
                        }
                    }

                    if (defect.areafunScale > 0)
                    {
                        // Dynamic area ratio: areafunScale / 100 times regionBase's area is the
                        // threshold for the merged area of components of at least areafunScalearea
                        // pixels; a merged region that reaches it fires.
                        double areaScaleThreshold = (double)((HTuple)(defect.areafunScale / 100) * regionBase.Area);

                        HRegion SelectedConnectedRegions = r1.SelectShape("area", "and", (double)defect.areafunScalearea, (double)9999999);
                        HRegion UnionSelectedConnectedRegions = SelectedConnectedRegions.Union1();
                        ConnectedRegions.Dispose();
                        ConnectedRegions = UnionSelectedConnectedRegions.SelectShape("area", "and", (double)areaScaleThreshold, (double)9999999);
                        UnionSelectedConnectedRegions.Dispose();
                        int ConnectedRegionsCount = (int)ConnectedRegions.CountObj();
                        if (ConnectedRegionsCount > 0)
                        {
                            HTuple RegionAreaT = (HTuple)ConnectedRegions.RegionFeatures("area");

                            if (AppCfg.Cfg.showMode)
                            {
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "动态面积比例";
                                flawInfo.hRegion = ConnectedRegions.Union1();
                                HRegion temp = ConnectedRegions.Union1();
                                flawInfo.CalFeatures();
                                flawInfo.imgChannel = defect.imgchannel;
                                flawInfo.area_rate = (int)((double)((double)temp.Area / (double)regionBase.Area) * 100);
                                defectData.flawInfos.Add(flawInfo);
                                temp.Dispose();
                            }
                            defectData.DefectCount = ConnectedRegionsCount;
                            defectData.Found = true;
                            defectData.funtype = "动态面积比例";
                            ImageReducedOrigin.Dispose();
                            ImageReducedOrigin = null;
                            ConnectedRegions.Dispose();
                            ConnectedRegions = null;
                            ImageMean.Dispose();
                            ImageMean = null;
                            ImageMedian.Dispose();
                            ImageMedian = null;
                            ImageGrayOpening.Dispose();
                            ImageGrayOpening = null;
                            ImageGrayClosing.Dispose();
                            ImageGrayClosing = null;
                            r1.Dispose();
                            r1 = null;
                            RegionAreaT.Dispose();
                            RegionAreaT = null;
                            return true;
                        }
                    }

                    if (defect.areafunAdd > 0)
                    {
                        // Dynamic summed area: components of at least areafunAddarea pixels are
                        // merged and fire when the total is areafunAdd or more, with no upper
                        // limit.
                        HRegion SelectRegion = r1.SelectShape("area", "and", (double)defect.areafunAddarea, (double)9999999);
                        HRegion RegionTemp = SelectRegion.Union1();
                        SelectRegion.Dispose();
                        ConnectedRegions.Dispose();
                        ConnectedRegions = RegionTemp.SelectShape("area", "and", (double)defect.areafunAdd, (double)9999999);
                        RegionTemp.Dispose();
                        int ConnectedRegionsCount = (int)ConnectedRegions.CountObj();
                        if (ConnectedRegionsCount > 0)
                        {
                            HTuple RegionAreaT = (HTuple)ConnectedRegions.RegionFeatures("area");
                            if (AppCfg.Cfg.showMode)
                            {
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "动态面积累加";
                                HRegion temp = ConnectedRegions.Union1();
                                flawInfo.hRegion = ConnectedRegions.Clone();
                                flawInfo.CalFeatures();
                                flawInfo.imgChannel = defect.imgchannel;
                                flawInfo.area_rate = (int)((double)((double)temp.Area / (double)regionBase.Area) * 100);
                                defectData.flawInfos.Add(flawInfo);
                                temp.Dispose();
                            }
                            defectData.DefectCount = ConnectedRegionsCount;
                            defectData.Found = true;
                            defectData.funtype = "动态面积累加";
                            ImageReducedOrigin.Dispose();
                            ImageReducedOrigin = null;
                            ConnectedRegions.Dispose();
                            ConnectedRegions = null;
                            ImageMean.Dispose();
                            ImageMean = null;
                            ImageMedian.Dispose();
                            ImageMedian = null;
                            ImageGrayOpening.Dispose();
                            ImageGrayOpening = null;
                            ImageGrayClosing.Dispose();
                            ImageGrayClosing = null;
                            r1.Dispose();
                            r1 = null;
                            RegionAreaT.Dispose();
                            RegionAreaT = null;
                            return true;
                        }
                    }

                    // Nothing fired in the dynamic stage, so all its objects are released.
                    ImageReducedOrigin.Dispose();
                    ImageReducedOrigin = null;
                    ImageMean.Dispose();
                    ImageMean = null;
                    ImageMedian.Dispose();
                    ImageMedian = null;
                    ImageGrayOpening.Dispose();
                    ImageGrayOpening = null;
                    ImageGrayClosing.Dispose();
                    ImageGrayClosing = null;
                    r1.Dispose();
                    r1 = null;
                    ConnectedRegions.Dispose();
                    ConnectedRegions = null;
                }

                // Time is recorded when no test fired.
                defectData.ProcTime = t.GetTime();
            }
            catch (Exception ex) { AppLog.Error("FindBlobDefect Error:" + ex.ToString()); defectData.Found = true; ret = true; }

            return ret;
        }

        /// <summary>
        /// 通过阈值范围查找blob缺陷
        /// </summary>
        /// <param name="defect">DefectInfo缺陷特性</param>
        /// <param name="regionTrans">仿射变换后的检测范围</param>
        /// <param name="image">输入原图</param>        
        /// <param name="defectData">缺陷结果数据</param>
        /// <returns>是否有error</returns>
        public bool FindBlobDefectByThre(ThreDefectInfo defect, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            // Single gray band, optional closing, opening and erosion, then one test on the total
            // area of everything found. The verdict is in defectData.Found; no count or feature
            // filtering is done.
            bool ret = false;
            defectData = new DefectData();
            TimeCount t = new TimeCount();
            t.Reset();

            try
            {
                HImage ImageReducedOrigin = image.ReduceDomain(regionTrans);
                // 显示模式下 
                if (AppCfg.Cfg.showMode)
                {
                    defectData.TransRegion?.Dispose();
                    // Display copy of the inspection region; any earlier one on this result is
                    // disposed first.
                    defectData.TransRegion = regionTrans.Clone();
                }

                int width,height;
                image.GetImageSize(out width, out height);

                //阈值分割
                HRegion r1 = ImageReducedOrigin.Threshold(defect.thresholddown, defect.thresholdup);

                // 是否填充小孔
                if (defect.closevalue > 0)
                {
                    // Closing with radius closevalue fills small holes; the opening with openvalue
                    // that follows removes small specks.
                    HRegion r2 = r1.ClosingCircle(defect.closevalue);
                    r1?.Dispose();
                    r1 = r2;
                }

                // 是否去掉小区域
                if (defect.openvalue > 0)
                {
                    HRegion r2 = r1.OpeningCircle(defect.openvalue);
                    r1?.Dispose();
                    r1 = r2;
                }

                if (defect.erovalue1 > 0)
                {
                    // TransRegionEro is filled in every mode here, and the erosion is applied
                    // before the split into components. With erovalue1 3 the region shrinks by 3.5
                    // pixels.
                    defectData.TransRegionEro = regionTrans.ErosionCircle(defect.erovalue1 + 0.5);
                    HRegion r2 = r1.Intersection(defectData.TransRegionEro);
                    r1?.Dispose();
                    r1 = r2;
                }

                // 形态学开闭运算
                HRegion r3 = r1.Connection();
                // The split into components serves only the preview list; the area test merges
                // them again.
                r1?.Dispose();
                r1 = r3;

                if (AppCfg.Cfg.showMode)
                {
                    for (int i = 1; i <= r1.CountObj(); i++)
                    {
                        PreFlawInfo preflawInfo = new PreFlawInfo();
                        preflawInfo.desc = "静态阈值预处理结果";
                        preflawInfo.hRegion = r1.SelectObj(i);
                        preflawInfo.CalFeatures();
                        preflawInfo.imgChannel = defect.imgchannel;
                        defectData.preFlawInfos.Add(preflawInfo);
                    }
                }

                // A non-positive defect.area is treated as 1, so the lower limit is at least one
                // pixel.
                double area = defect.area > 0 ? defect.area : 1;

                HRegion ConnectedRegions = r1.Union1();
                // The total area is truncated to int. Example: limits 50 to 500 and a total of 0
                // fire only when areaSelectInvert is set, while a total of 300 fires only when it
                // is not.
                int ConnectedRegionsCount = (int)ConnectedRegions.Area;
                // 总面积在上下限范围内（取反时在范围外）则检出
                if ((ConnectedRegionsCount >= area) && ConnectedRegionsCount <= defect.areaUp && !defect.areaSelectInvert ||
                  defect.areaSelectInvert && (ConnectedRegionsCount < area || ConnectedRegionsCount > defect.areaUp))
                {
                    defectData.area = ConnectedRegions.Area;
                    // A hit counts as one defect, whatever the number of components.
                    defectData.DefectCount = 1;
                    if (AppCfg.Cfg.showMode)
                    {
                        FlawInfo flawInfo = new FlawInfo();
                        // The flaw text carries the total area.
                        flawInfo.desc = "静态blob检出 面积：" + ConnectedRegions.Area.D.ToString();
                        flawInfo.hRegion = ConnectedRegions.Clone();
                        flawInfo.num = 1;
                        flawInfo.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flawInfo);
                        defectData.DefectRegion = ConnectedRegions.Clone();
                    }
                    defectData.ProcTime = t.GetTime();
                    defectData.Found = true;
                    defectData.funtype = "静态blob";
                }

                // The merged and split regions are released whether or not the test fired.
                ConnectedRegions?.Dispose();
                r1?.Dispose();
                defectData.ProcTime = t.GetTime();
            }
            catch (Exception ex) { AppLog.Error("FindBlobDefect Error:" + ex.ToString()); }

            return ret;
        }

        /// <summary>
        /// 通过Dyn阈值范围查找blob缺陷
        /// </summary>
        /// <param name="defect">DynDefectInfo缺陷特性</param>
        /// <param name="regionTrans">仿射变换后的检测范围</param>
        /// <param name="image">输入原图</param>    
        /// <param name="defectData">缺陷结果数据</param>
        /// <returns>是否有error</returns>
        public bool FindBlobDefectByDyn(DynDefectInfo defect, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            // Dynamic-threshold variant with its own parameter set: the same FunType filters as
            // the dynamic stage of FindBlobDefect, then cleanup, optional erosion and a count of
            // components that are either very small or very large.
            bool ret = false;
            defectData = new DefectData();
            TimeCount t = new TimeCount();
            t.Reset();

            try
            {
                HImage ImageReducedOrigin = image.ReduceDomain(regionTrans);
                // 显示模式下 
                if (AppCfg.Cfg.showMode)
                {
                    defectData.TransRegion?.Dispose();
                    defectData.TransRegion = regionTrans.Clone();
                }

                int width,height;
                image.GetImageSize(out width, out height);

                // 获取区域特征图像
                string what;
                if (defect.contrast == DefectContrast.暗瑕疵)
                {
                    what = "dark";
                }
                else
                {
                    what = "light";
                }
                // All four reference images are created empty, so each branch only fills those it
                // needs.
                HImage ImageMean = new HImage(), ImageMedian = new HImage();
                HImage ImageGrayOpening = new HImage(),ImageGrayClosing = new HImage();
                HRegion r1 = new HRegion();

                // The FunType cases match the dynamic stage of FindBlobDefect: Mean and Median
                // filters, a Gray opening or closing, Standard with a mean-filled band, and
                // Average with a global threshold.
                switch (defect.funtype)
                {
                    case FunType.Mean:
                        ImageMean = ImageReducedOrigin.MeanImage(defect.matrixwidth, defect.matrixheight);
                        r1 = ImageMean.DynThreshold(ImageReducedOrigin, (double)defect.threfun, what);
                        break;
                    case FunType.Median:
                        ImageMedian = ImageReducedOrigin.MedianRect(defect.matrixwidth, defect.matrixheight);
                        r1 = ImageMedian.DynThreshold(ImageReducedOrigin, (double)defect.threfun, what);
                        break;
                    case FunType.Gray:
                        //动态阈值与灰度形态学处理后的图像进行比较
                        if (what == "dark")
                        {
                            ImageGrayOpening = ImageReducedOrigin.GrayErosionRect(defect.matrixwidth, defect.matrixheight);
                            ImageMean = ImageGrayOpening.GrayDilationRect(defect.matrixwidth, defect.matrixheight);
                        }
                        else
                        {
                            ImageGrayClosing = ImageReducedOrigin.GrayDilationRect(defect.matrixwidth, defect.matrixheight);
                            ImageMean = ImageGrayClosing.GrayErosionRect(defect.matrixwidth, defect.matrixheight);
                        }
                        r1 = ImageMean.DynThreshold(ImageReducedOrigin, (double)defect.threfun, what);
                        break;
                    case FunType.Standard:
                        {
                            HRegion RegionDilation, RegionDifference;
                            RegionDilation = regionTrans.DilationCircle((double)10);
                            // RegionDifference is the 10-pixel band just outside regionTrans.
                            RegionDifference = RegionDilation.Difference(regionTrans);

                            //背景灰度均值
                            double meanr, deviationr;
                            // meanr is the mean gray of regionTrans, written into the band so the
                            // variance threshold near the edge sees that value.
                            meanr = regionTrans.Intensity(image, out deviationr);
                            HImage ImagesThred = image.ReduceDomain(RegionDilation);

                            HTuple pointRow, pointCol, oldValue;
                            RegionDifference.GetRegionPoints(out pointRow, out pointCol);
                            oldValue = null;
                            bool flag = false;
                            // The band is patched only when every point lies inside the image.
                            if ((int)((new HTuple(pointRow.TupleLength())).TupleGreater(-1)) != 0 && (int)((new HTuple(pointRow.TupleMax())).TupleLess(height)) != 0 && (int)((new HTuple(pointCol.TupleMax())).TupleLess(width)) != 0 && (int)((new HTuple(pointRow.TupleMin())).TupleGreater(-1)) != 0 && (int)((new HTuple(pointCol.TupleMin())).TupleGreater(-1)) != 0)
                            {
                                // The old band values are saved and restored after thresholding,
                                // since the reduced image shares its pixel data with image.
                                oldValue = image.GetGrayval(pointRow, pointCol);
                                int temNum1 = pointRow.TupleLength();
                                HTuple MeanAffine = new HTuple();
                                MeanAffine = HTuple.TupleGenConst((HTuple)temNum1, (HTuple)meanr);
                                ImagesThred.SetGrayval(pointRow, pointCol, MeanAffine);
                                flag = true;
                            }
                            HImage reducedImage = ImagesThred.ReduceDomain(regionTrans);
                            // Window matrixwidth by matrixheight, deviation factor 0.8, absolute
                            // threshold threfun.
                            r1 = reducedImage.VarThreshold(defect.matrixwidth, defect.matrixheight, (double)0.8, (double)defect.threfun, what);
                            if (flag)
                                ImagesThred.SetGrayval(pointRow, pointCol, oldValue);
                            RegionDilation.Dispose();
                            RegionDilation = null;
                            RegionDifference.Dispose();
                            RegionDifference = null;
                            ImagesThred.Dispose();
                            ImagesThred = null;
                            reducedImage.Dispose();
                            reducedImage = null;
                            break;
                        }
                    case FunType.Average:
                        {
                            double meanr, deviationr;
                            meanr = regionTrans.Intensity(image, out deviationr);
                            HImage ImageTemp = image.ReduceDomain(regionTrans);
                            double up = 0;
                            double down = 255;
                            // Dark keeps 0 to mean minus threfun, raised to 1 if that is 0 or
                            // less; light keeps mean plus threfun to 255, capped at 255. Example:
                            // mean 60 and threfun 70 give -10, raised to 1, so only 0 to 1 is
                            // kept.
                            if (defect.contrast == DefectContrast.暗瑕疵)
                            {
                                up = 0;
                                down = meanr - defect.threfun;
                                if (down <= 0)
                                    down = 1;
                            }
                            else
                            {
                                down = 255;
                                up = meanr + defect.threfun;
                                if (up >= 255)
                                    up = 255;
                            }
                            // up is the lower bound and down the upper bound of the threshold.
                            r1 = ImageTemp.Threshold(up, down);
                            ImageTemp.Dispose();
                            ImageTemp = null;
                            break;
                        }
                }

                // 是否填充小孔
                if (defect.closevalue > 0)
                {
                    r1 = r1.ClosingCircle(defect.closevalue);
                }

                // 是否去掉小区域
                if (defect.openvalue > 0)
                {
                    r1 = r1.OpeningCircle(defect.openvalue);
                }

                if (defect.erovalue > 0)
                {
                    // erovalue shrinks regionTrans by erovalue + 0.5 pixels before the split;
                    // TransRegionEro is set in every mode.
                    defectData.TransRegionEro = regionTrans.ErosionCircle(defect.erovalue + 0.5);
                    HRegion r2 = r1.Intersection(defectData.TransRegionEro);
                    r1?.Dispose();
                    r1 = r2;
                }

                // 形态学开闭运算
                HRegion r3 = r1.Connection();
                r1?.Dispose();
                r1 = r3;

                if (AppCfg.Cfg.showMode)
                {
                    for (int i = 1; i <= r1.CountObj(); i++)
                    {
                        PreFlawInfo preflawInfo = new PreFlawInfo();
                        preflawInfo.desc = "动态";
                        preflawInfo.hRegion = r1.SelectObj(i);
                        preflawInfo.CalFeatures();
                        preflawInfo.imgChannel = defect.imgchannel;
                        defectData.preFlawInfos.Add(preflawInfo);
                    }
                }
                // A non-positive area counts as 1. Components of at most area0 pixels and those of
                // areaUp pixels or more are kept together, and sizes strictly between are ignored.
                // Example: area0 10 and areaUp 500 keep components of 5 and 900 pixels and drop
                // one of 80.
                double area0 = defect.area > 0 ? defect.area : 1;
                HRegion ConnectedRegions0, ConnectedRegions1;
                // 依据小斑点阈值判断是否也检出
                ConnectedRegions0 = r1.SelectShape("area", "and", 0, area0);
                ConnectedRegions1 = r1.SelectShape("area", "and", defect.areaUp, 9.99999999999999e+14);

                // The two selections are merged and split again, giving the components that are
                // counted.
                HRegion ConnectedRegions = ConnectedRegions1.Union2(ConnectedRegions0);

                r1?.Dispose();
                r1 = ConnectedRegions.Connection();

                // 统计得到的小斑点的个数是否超过 num1
                int ConnectedRegionsCount = (int)r1.CountObj();
                // Example: num1 0 fires on a single kept component; num1 2 needs at least three.
                if (ConnectedRegionsCount > defect.num1)
                {
                    // defectData.area is the total area of all kept components.
                    defectData.area = ConnectedRegions.Area;
                    defectData.DefectCount = ConnectedRegionsCount;
                    if (AppCfg.Cfg.showMode)
                    {
                        FlawInfo flawInfo = new FlawInfo();
                        // The flaw text carries the total area as an integer.
                        flawInfo.desc = "动态blob检出 面积：" + ConnectedRegions.Area.I.ToString();
                        flawInfo.hRegion = ConnectedRegions.Clone();
                        flawInfo.num = ConnectedRegionsCount;
                        flawInfo.imgChannel = defect.imgchannel;
                        defectData.flawInfos.Add(flawInfo);
                        defectData.DefectRegion = ConnectedRegions.Clone();
                    }
                    defectData.ProcTime = t.GetTime();
                    defectData.Found = true;
                    defectData.funtype = "动态blob";
                }

                ConnectedRegions0?.Dispose();
                ConnectedRegions1?.Dispose();
                ConnectedRegions?.Dispose();
                r1?.Dispose();
                defectData.ProcTime = t.GetTime();

            }
            catch (Exception ex) { AppLog.Error("FindBlobDefect Error:" + ex.ToString()); }

            return ret;
        }

        /// <summary>
        /// 检测定位特征点距离、平行线间距、圆半径
        /// </summary>
        /// <param name="transData">定位特征点数据</param>
        /// <param name="defect">MeasureInfo 检测特性</param>
        /// <param name="regionTrans">仿射变换后的检测范围</param>
        /// <param name="image">输入原始图</param>   
        /// <param name="defectData">缺陷结果数据</param>
        /// <returns>是否完成测量</returns> 
        public bool FindMeasureDefect(TransInfo transData, MeasureInfo defect, HRegion regionTrans, HImage image, out DefectData defectData)
        {
            // Measures a size or an angle inside the parts of regionTrans after moving them to the
            // matched pose. result becomes true only when a measurement completes; the tolerance
            // verdict is in defectData.Found. Pixel values become real values through PixelValue
            // times SizeKValue plus SizeBValue, except the line angle, which is compared in
            // degrees as measured.
            bool result = false;

            TimeCount t = new TimeCount();
            t.Reset();
            defectData = new DefectData();

            try
            {
                // Each connected part of regionTrans is one measuring area; the order of parts
                // matters for the two-part measurements.
                HRegion ConnectedRegions = regionTrans.Connection();
                HHomMat2D Transform = new HHomMat2D();
                // Num is counted before the move; a rigid transform does not change the number of
                // parts.
                int Num = (int)ConnectedRegions.CountObj();
                // The rigid transform maps the model point and angle onto the matched point and
                // angle. Example: model (100, 100, 0) to match (110, 95, 0) moves every part 10
                // rows down and 5 columns left.
                Transform.VectorAngleToRigid(transData.ModelRow, transData.ModelCol, transData.ModelAngle, transData.MatchRow, transData.MatchCol, transData.MatchAngle);
                ConnectedRegions = ConnectedRegions.AffineTransRegion(Transform, "nearest_neighbor");

                // 显示模式下 
                if (AppCfg.Cfg.showMode)
                    defectData.TransRegion = ConnectedRegions.Clone();

                // The display colour is copied for every measurement type.
                defectData.meaData.Color = defect.ShowColor;

                if (defect.MeaType == MeaShapeType.圆直径)
                {
                    if (Num > 0)
                    {
                        // Circle diameter uses only the first part, even when there are more.
                        HRegion Region = ConnectedRegions.SelectObj(1);

                        HImage ReducedImage = image.ReduceDomain(Region);
                        HRegion ThresholdImage = ReducedImage.Threshold(defect.ThreDown, defect.ThreUp);
                        // Threshold ThreDown to ThreUp, then closing and opening with radius 3.5,
                        // smooth the outline before the largest component is kept.
                        ThresholdImage = ThresholdImage.ClosingCircle(3.5).OpeningCircle(3.5);
                        ThresholdImage = ThresholdImage.Connection();
                        ThresholdImage = ThresholdImage.SelectShapeStd("max_area", 70);
                        // 获取轮廓后使用geotukey方式拟合圆
                        HXLDCont ContourImage = ThresholdImage.GenContourRegionXld("border");
                        // A robust geotukey circle fit on the border contour gives the centre and
                        // radius; only the radius is used.
                        ContourImage.FitCircleContourXld("geotukey", -1, 0, 0, 3, 2,
                          out HTuple Row, out HTuple Column, out HTuple Radius, out HTuple StartPhi, out HTuple EndPhi, out HTuple PointOrder);

                        if (AppCfg.Cfg.showMode)
                        {
                            PreFlawInfo preflawInfo = new PreFlawInfo();
                            preflawInfo.desc = "静态";
                            preflawInfo.hRegion = ThresholdImage.Clone();
                            preflawInfo.CalFeatures();
                            preflawInfo.imgChannel = defect.imgchannel;
                            defectData.preFlawInfos.Add(preflawInfo);
                        }

                        // Diameter is twice the radius rounded to two decimals: radius 25.437
                        // gives 50.87.
                        defectData.PixelValue = Math.Round(Radius * 2, 2);
                        // Example: SizeKValue 0.02 and SizeBValue 0.01 turn 50.87 pixels into
                        // 1.0274.
                        defectData.RealValue = defectData.PixelValue * defect.SizeKValue + defect.SizeBValue;

                        // Found is set when the real value lies outside RealSizeDown to
                        // RealSizeUp; a value exactly on a limit passes.
                        if (defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp)
                        {
                            defectData.Found = true;
                            if (AppCfg.Cfg.showMode)
                            {
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "圆直径";
                                flawInfo.hRegion = ThresholdImage.Clone();
                                flawInfo.CalFeatures();
                                flawInfo.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flawInfo);
                            }
                        }

                        defectData.meaData.PixelValue = defectData.PixelValue;
                        defectData.meaData.RealValue = defectData.RealValue;
                        // The label sits 20 pixels up and left of the thresholded region's centre.
                        defectData.meaData.Row = ThresholdImage.Row - 20;
                        defectData.meaData.Col = ThresholdImage.Column - 20;
                        defectData.meaData.hObjects.Add(ThresholdImage.Clone());

                        // result is true even when the value is out of tolerance; it only says a
                        // measurement was made.
                        result = true;
                    }
                }
                
                else if (defect.MeaType == MeaShapeType.平行边距离)
                {
                    // Parallel-edge distance needs exactly two parts; any other count leaves
                    // result false.
                    if (Num == 2)
                    {
                        // 获取图片尺寸
                        HTuple Width, Height;
                        image.GetImageSize(out Width, out Height);

                        if (defect.EdgeDir == EdgeDir.水平)
                        {
                            // For EdgeDir.水平 the parts are sorted by the row of their first point,
                            // so part 1 is the upper one.
                            ConnectedRegions = ConnectedRegions.SortRegion("first_point", "true", "row");
                            HXLDCont line1, line2;
                            // 将仿射变换后的标准最小框进行可视化 
                            ConnectedRegions.SelectObj(1).SmallestRectangle2(out double Row1, out double Column1, out double Phi, out double Length1, out double Length2);
                            // The long axis of part 1 runs from the centre plus to the centre
                            // minus Length1 along Phi; rows subtract the sine because image rows
                            // grow downward. Example: centre (200, 300), Phi 0 and Length1 50 give
                            // (200, 350) and (200, 250).
                            double Row11 = Row1 - Length1 * (new HTuple(Phi)).TupleSin();
                            double Column11 = Column1 + Length1 * (new HTuple(Phi)).TupleCos();
                            double Row12 = Row1 + Length1 * (new HTuple(Phi)).TupleSin();
                            double Column12 = Column1 - Length1 * (new HTuple(Phi)).TupleCos();
                            HRegion RegionLine1 = new HRegion();
                            RegionLine1.GenRegionLine(Row11, Column11, Row12, Column12);

                            // Every pixel of the axis line is a possible measuring position; the
                            // loop below uses every fifth one.
                            RegionLine1.GetRegionPoints(out HTuple Rows, out HTuple Columns);
                            // Phi minus pi/2 turns each measuring rectangle across the axis, so
                            // its profile runs over the edge.
                            double angle1 = Phi - 0.5 * Math.PI;
                            string select_type = "";
                            // EdgePolarity.白到黑 selects 'negative' transitions and anything else
                            // 'positive'; SelectType.第一个 further down selects the 'first' edge and
                            // anything else the 'last'.
                            if (defect.EdgePola1 == EdgePolarity.白到黑)
                            {
                                select_type = "negative";
                            }
                            else
                            {
                                select_type = "positive";
                            }

                            string find_edge1 = "";
                            if (defect.SeleType1 == SelectType.第一个)
                            {
                                find_edge1 = "first";
                            }
                            else
                            {
                                find_edge1 = "last";
                            }
                            HTuple Row_t_top_bk = new HTuple();
                            HTuple Column_t_top_bk = new HTuple();
                            int NumRow_top_bk = 0;
                            // Example: an axis line of 200 pixels gives positions 0, 5, up to 195,
                            // which is 40 measurements.
                            for (int i = 0; i < Rows.TupleLength(); i += 5)
                            {
                                HMeasure Measure = new HMeasure();
                                // Each measuring rectangle has half-length Length2, the part's
                                // half-width, and half-width 5, and is sized for the whole image.
                                Measure.GenMeasureRectangle2(Rows[i].D, Columns[i].D, angle1, Length2, 5, Width, Height, "nearest_neighbor");
                                Measure.MeasurePos(image, 1, defect.EdgeThre, select_type, find_edge1, out HTuple RowEdge, out HTuple ColEdge, out HTuple Amplitude, out HTuple Distance);

                                // Only the first returned edge per position is stored; positions
                                // without an edge add nothing.
                                if (RowEdge.TupleLength() > 0)
                                {
                                    Row_t_top_bk[NumRow_top_bk] = RowEdge[0];
                                    Column_t_top_bk[NumRow_top_bk] = ColEdge[0];
                                    NumRow_top_bk += 1;
                                }

                                Measure.Dispose();
                                Measure = null;

                                ColEdge.Dispose();
                                ColEdge = null;
                                Amplitude.Dispose();
                                Amplitude = null;
                                Distance.Dispose();
                                Distance = null;

                            }
                            HRegion RegionR;
                            PreFlawInfo preflawInfo;
                            // More than two edge points are needed; otherwise the method returns
                            // false at once.
                            if (Row_t_top_bk.TupleLength() > 2)
                            {
                                line1 = new HXLDCont();
                                // The edge points become a polygon contour for the line fit.
                                line1.GenContourPolygonXld(Row_t_top_bk, Column_t_top_bk);
                                if (AppCfg.Cfg.showMode)
                                {
                                    RegionR = new HRegion();
                                    RegionR.GenEmptyRegion();
                                    // A polygon region over the points serves only the display and
                                    // the label position.
                                    RegionR.GenRegionPolygon(Row_t_top_bk, Column_t_top_bk);
                                    defectData.meaData.Row = RegionR.Row - 20;
                                    defectData.meaData.Col = RegionR.Column - 20;
                                    defectData.meaData.hObjects.Add(RegionR.Clone());

                                    preflawInfo = new PreFlawInfo();
                                    preflawInfo.desc = "静态";
                                    preflawInfo.hRegion = RegionR;
                                    preflawInfo.CalFeatures();
                                    preflawInfo.imgChannel = defect.imgchannel;
                                    defectData.preFlawInfos.Add(preflawInfo);
                                }
                            }
                            else { return false; }

                            // Part 2 goes through the same steps with its own polarity and edge
                            // selection.
                            ConnectedRegions.SelectObj(2).SmallestRectangle2(out Row1, out Column1, out Phi, out Length1, out Length2);
                            Row11 = Row1 - Length1 * (new HTuple(Phi)).TupleSin();
                            Column11 = Column1 + Length1 * (new HTuple(Phi)).TupleCos();
                            Row12 = Row1 + Length1 * (new HTuple(Phi)).TupleSin();
                            Column12 = Column1 - Length1 * (new HTuple(Phi)).TupleCos();
                            HRegion RegionLine2 = new HRegion();
                            RegionLine2.GenRegionLine(Row11, Column11, Row12, Column12);

                            RegionLine2.GetRegionPoints(out Rows, out Columns);
                            double angle2 = Phi - 0.5 * Math.PI;

                            string select_type2 = "";
                            if (defect.EdgePola2 == EdgePolarity.白到黑)
                            {
                                select_type2 = "negative";
                            }
                            else
                            {
                                select_type2 = "positive";
                            }

                            string find_edge2 = "";
                            if (defect.SeleType2 == SelectType.第一个)
                            {
                                find_edge2 = "first";
                            }
                            else
                            {
                                find_edge2 = "last";
                            }
                            HTuple Row_t_Bottom_bk = new HTuple();
                            HTuple Column_t_Bottom_bk = new HTuple();
                            int NumRow_Bottom_bk = 0;
                            for (int i = 0; i < Rows.TupleLength(); i += 5)
                            {
                                HMeasure Measure = new HMeasure();
                                Measure.GenMeasureRectangle2(Rows[i].D, Columns[i].D, angle2, Length2, 5, Width, Height, "nearest_neighbor");
                                Measure.MeasurePos(image, 1, defect.EdgeThre, select_type2, find_edge2, out HTuple RowEdge, out HTuple ColEdge, out HTuple Amplitude, out HTuple Distance);

                                if (RowEdge.TupleLength() > 0)
                                {
                                    Row_t_Bottom_bk[NumRow_Bottom_bk] = RowEdge[0];
                                    Column_t_Bottom_bk[NumRow_Bottom_bk] = ColEdge[0];
                                    NumRow_Bottom_bk += 1;
                                }

                                Measure.Dispose();
                                Measure = null;

                                ColEdge.Dispose();
                                ColEdge = null;
                                Amplitude.Dispose();
                                Amplitude = null;
                                Distance.Dispose();
                                Distance = null;
                            }

                            if (Row_t_Bottom_bk.TupleLength() > 2)
                            {
                                line2 = new HXLDCont();
                                line2.GenContourPolygonXld(Row_t_Bottom_bk, Column_t_Bottom_bk);
                                if (AppCfg.Cfg.showMode)
                                {
                                    HRegion Region = new HRegion();
                                    Region.GenEmptyRegion();
                                    Region.GenRegionPolygon(Row_t_Bottom_bk, Column_t_Bottom_bk);
                                    defectData.meaData.hObjects.Add(Region.Clone());
                                    preflawInfo = new PreFlawInfo();
                                    preflawInfo.desc = "静态";
                                    preflawInfo.hRegion = Region;
                                    preflawInfo.CalFeatures();
                                    preflawInfo.imgChannel = defect.imgchannel;
                                    defectData.preFlawInfos.Add(preflawInfo);
                                }
                            }
                            else { return false; }

                            if (line1 != null && line2 != null)
                            {
                                // Robust Tukey line fits on both edge contours.
                                line1.FitLineContourXld("tukey", -1, 0, 5, 2, out HTuple RowBegin, out HTuple ColBegin,
                                     out HTuple RowEnd, out HTuple ColEnd, out HTuple Nr, out HTuple Nc, out HTuple Dist);

                                line2.FitLineContourXld("tukey", -1, 0, 5, 2, out HTuple RowBegin1, out HTuple ColBegin1,
                                    out HTuple RowEnd1, out HTuple ColEnd1, out HTuple Nr1, out HTuple Nc1, out HTuple Dist1);

                                // DistanceSl gives the smallest and largest distance between the
                                // two fitted segments; their mean is the reported gap. Example:
                                // 98.2 and 101.8 give 100.0.
                                HOperatorSet.DistanceSl(RowBegin, ColBegin, RowEnd, ColEnd, RowBegin1,
                                    ColBegin1, RowEnd1, ColEnd1, out HTuple distMin, out HTuple distMax);

                                defectData.PixelValue = (distMin + distMax) / 2;

                                defectData.PixelValue = Math.Round(defectData.PixelValue, 2);
                                defectData.RealValue = defectData.PixelValue * defect.SizeKValue + defect.SizeBValue;
                                // An out-of-tolerance gap sets Found; the flaw entry here carries
                                // no region.
                                if (defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp)
                                {
                                    defectData.Found = true;
                                    if (AppCfg.Cfg.showMode)
                                    {
                                        FlawInfo flawInfo = new FlawInfo();
                                        flawInfo.desc = "平行边距离";
                                        flawInfo.CalFeatures();
                                        flawInfo.imgChannel = defect.imgchannel;
                                        defectData.flawInfos.Add(flawInfo);
                                    }
                                }

                                defectData.meaData.PixelValue = defectData.PixelValue;
                                defectData.meaData.RealValue = defectData.RealValue;

                                result = true;
                            }
                        }
                        else if (defect.EdgeDir == EdgeDir.垂直)
                        {
                            // For EdgeDir.垂直 the parts are sorted by the column of their first
                            // point, so part 1 is the left one.
                            ConnectedRegions = ConnectedRegions.SortRegion("first_point", "true", "column");
                            HXLDCont linel, line2;
                            // 将仿射变换后的标准最小框进行可视化
                            ConnectedRegions.SelectObj(1).SmallestRectangle2(out double Row1, out double Column1, out double Phi, out double Length1, out double Length2);
                            double Row11 = Row1 - Length1 * (new HTuple(Phi)).TupleSin();
                            double Column11 = Column1 + Length1 * (new HTuple(Phi)).TupleCos();
                            double Row12 = Row1 + Length1 * (new HTuple(Phi)).TupleSin();
                            double Column12 = Column1 - Length1 * (new HTuple(Phi)).TupleCos();
                            HRegion RegionLine1 = new HRegion();
                            RegionLine1.GenRegionLine(Row11, Column11, Row12, Column12);

                            RegionLine1.GetRegionPoints(out HTuple Rows, out HTuple Columns);

                            // For a vertical part Phi is near plus or minus pi/2, and shifting it
                            // by pi/2 toward 0 keeps the measuring angle near 0 either way.
                            // Example: Phi 1.55 gives about -0.02 and Phi -1.55 about 0.02.
                            double angle1 = 0;
                            if (Phi > 0)
                            {
                                angle1 = Phi - 0.5 * Math.PI;
                            }
                            else
                            {
                                angle1 = Phi + 0.5 * Math.PI;
                            }

                            string select_type = "";
                            if (defect.EdgePola1 == EdgePolarity.白到黑)
                            {
                                select_type = "negative";
                            }
                            else
                            {
                                select_type = "positive";
                            }

                            string find_edge1 = "";
                            if (defect.SeleType1 == SelectType.第一个)
                            {
                                find_edge1 = "first";
                            }
                            else
                            {
                                find_edge1 = "last";
                            }
                            HTuple Row_t_left_bk = new HTuple();
                            HTuple Column_t_left_bk = new HTuple();
                            int NumRow_left_bk = 0;
                            for (int i = 0; i < Rows.TupleLength(); i += 5)
                            {
                                HMeasure Measure = new HMeasure();
                                Measure.GenMeasureRectangle2(Rows[i].D, Columns[i].D, angle1, Length2, 5, Width, Height, "nearest_neighbor");
                                Measure.MeasurePos(image, 1, defect.EdgeThre, select_type, find_edge1, out HTuple RowEdge, out HTuple ColEdge, out HTuple Amplitude, out HTuple Distance);

                                if (RowEdge.TupleLength() > 0)
                                {
                                    Row_t_left_bk[NumRow_left_bk] = RowEdge[0];
                                    Column_t_left_bk[NumRow_left_bk] = ColEdge[0];
                                    NumRow_left_bk += 1;
                                }

                                Measure.Dispose();
                                Measure = null;
                                ColEdge.Dispose();
                                ColEdge = null;
                                Amplitude.Dispose();
                                Amplitude = null;
                                Distance.Dispose();
                                Distance = null;
                            }

                            HRegion RegionR;
                            PreFlawInfo preflawInfo;
                            if (Row_t_left_bk.TupleLength() > 2)
                            {
                                linel = new HXLDCont();
                                linel.GenContourPolygonXld(Row_t_left_bk, Column_t_left_bk);
                                if (AppCfg.Cfg.showMode)
                                {
                                    RegionR = new HRegion();
                                    RegionR.GenEmptyRegion();
                                    RegionR.GenRegionPolygon(Row_t_left_bk, Column_t_left_bk);

                                    defectData.meaData.Row = RegionR.Row - 20;
                                    defectData.meaData.Col = RegionR.Column - 20;
                                    defectData.meaData.hObjects.Add(RegionR.Clone());

                                    preflawInfo = new PreFlawInfo();
                                    preflawInfo.desc = "静态";
                                    preflawInfo.hRegion = RegionR;
                                    preflawInfo.CalFeatures();
                                    preflawInfo.imgChannel = defect.imgchannel;
                                    defectData.preFlawInfos.Add(preflawInfo);
                                }
                            }
                            else { return false; }

                            // Part 2, the right one, repeats the measuring with its own polarity
                            // and edge selection.
                            ConnectedRegions.SelectObj(2).SmallestRectangle2(out Row1, out Column1, out Phi,
                                out Length1, out Length2);
                            Row11 = Row1 - Length1 * (new HTuple(Phi)).TupleSin();
                            Column11 = Column1 + Length1 * (new HTuple(Phi)).TupleCos();
                            Row12 = Row1 + Length1 * (new HTuple(Phi)).TupleSin();
                            Column12 = Column1 - Length1 * (new HTuple(Phi)).TupleCos();
                            HRegion RegionLine2 = new HRegion();
                            RegionLine2.GenRegionLine(Row11, Column11, Row12, Column12);

                            RegionLine2.GetRegionPoints(out Rows, out Columns);

                            double angle2 = 0;
                            if (Phi > 0)
                            {
                                angle2 = Phi - 0.5 * Math.PI;
                            }
                            else
                            {
                                angle2 = Phi + 0.5 * Math.PI;
                            }

                            string select_type2 = "";
                            if (defect.EdgePola2 == EdgePolarity.白到黑)
                            {
                                select_type2 = "negative";
                            }
                            else
                            {
                                select_type2 = "positive";
                            }

                            string find_edge2 = "";
                            if (defect.SeleType2 == SelectType.第一个)
                            {
                                find_edge2 = "first";
                            }
                            else
                            {
                                find_edge2 = "last";
                            }
                            HTuple Row_t_right_bk = new HTuple();
                            HTuple Column_t_right_bk = new HTuple();
                            int NumRow_right_bk = 0;
                            for (int i = 0; i < Rows.TupleLength(); i += 5)
                            {
                                HMeasure Measure = new HMeasure();
                                Measure.GenMeasureRectangle2(Rows[i].D, Columns[i].D, angle2, Length2, 5, Width, Height, "nearest_neighbor");
                                Measure.MeasurePos(image, 1, defect.EdgeThre, select_type2, find_edge2, out HTuple RowEdge, out HTuple ColEdge, out HTuple Amplitude, out HTuple Distance);

                                if (RowEdge.TupleLength() > 0)
                                {
                                    Row_t_right_bk[NumRow_right_bk] = RowEdge[0];
                                    Column_t_right_bk[NumRow_right_bk] = ColEdge[0];
                                    NumRow_right_bk += 1;
                                }

                                Measure.Dispose();
                                Measure = null;
                                ColEdge.Dispose();
                                ColEdge = null;
                                Amplitude.Dispose();
                                Amplitude = null;
                                Distance.Dispose();
                                Distance = null;
                            }

                            if (Row_t_right_bk.TupleLength() > 2)
                            {
                                line2 = new HXLDCont();
                                line2.GenContourPolygonXld(Row_t_right_bk, Column_t_right_bk);
                                if (AppCfg.Cfg.showMode)
                                {
                                    HRegion Region = new HRegion();
                                    Region.GenEmptyRegion();
                                    Region.GenRegionPolygon(Row_t_right_bk, Column_t_right_bk);
                                    defectData.meaData.hObjects.Add(Region.Clone());
                                    preflawInfo = new PreFlawInfo();
                                    preflawInfo.desc = "静态";
                                    preflawInfo.hRegion = Region;
                                    preflawInfo.CalFeatures();
                                    preflawInfo.imgChannel = defect.imgchannel;
                                    defectData.preFlawInfos.Add(preflawInfo);
                                }
                            }
                            else { return false; }

                            if (linel != null && line2 != null)
                            {
                                linel.FitLineContourXld("tukey", -1, 0, 5, 2, out HTuple RowBegin,
                                    out HTuple ColBegin, out HTuple RowEnd, out HTuple ColEnd, out HTuple Nr, out HTuple Nc, out HTuple Dist);
                                line2.FitLineContourXld("tukey", -1, 0, 5, 2, out HTuple RowBegin1,
                                    out HTuple ColBegin1, out HTuple RowEnd1, out HTuple ColEnd1, out HTuple Nr1, out HTuple Nc1, out HTuple Dist1);

                                // The reported gap is again the mean of the smallest and largest
                                // segment distance.
                                HOperatorSet.DistanceSl(RowBegin, ColBegin, RowEnd, ColEnd, RowBegin1,
                                    ColBegin1, RowEnd1, ColEnd1, out HTuple distMin, out HTuple distMax);
                                defectData.PixelValue = (distMin + distMax) / 2;

                                defectData.PixelValue = Math.Round(defectData.PixelValue, 2);
                                defectData.RealValue = defectData.PixelValue * defect.SizeKValue + defect.SizeBValue;
                                if (defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp)
                                {
                                    defectData.Found = true;
                                    if (AppCfg.Cfg.showMode)
                                    {
                                        FlawInfo flawInfo = new FlawInfo();
                                        flawInfo.desc = "平行边距离";
                                        flawInfo.CalFeatures();
                                        flawInfo.imgChannel = defect.imgchannel;
                                        defectData.flawInfos.Add(flawInfo);
                                    }
                                }

                                defectData.meaData.PixelValue = defectData.PixelValue;
                                defectData.meaData.RealValue = defectData.RealValue;

                                result = true;
                            }
                        }
                    }
                }
                else if (defect.MeaType == MeaShapeType.矩形长)
                {
                    // Rectangle length uses only the first part.
                    if (Num > 0)
                    {
                        HRegion Region = ConnectedRegions.SelectObj(1);

                        HImage ReducedImage = image.ReduceDomain(Region);
                        HRegion ThresholdImage = ReducedImage.Threshold(defect.ThreDown, defect.ThreUp);
                        ThresholdImage = ThresholdImage.ClosingCircle(3.5).OpeningCircle(3.5);
                        ThresholdImage = ThresholdImage.Connection();
                        // Components with area in AreaDown to AreaUp are merged, so the rectangle
                        // spans every kept piece.
                        ThresholdImage = ThresholdImage.SelectShape("area", "and", defect.AreaDown, defect.AreaUp);
                        ThresholdImage = ThresholdImage.Union1();
                        ThresholdImage.SmallestRectangle2(out HTuple Row, out HTuple Column, out HTuple Phi,
                            out HTuple Length1, out HTuple Length2);

                        if (AppCfg.Cfg.showMode)
                        {
                            PreFlawInfo preflawInfo = new PreFlawInfo();
                            preflawInfo.desc = "静态";
                            preflawInfo.hRegion = ThresholdImage.Clone();
                            preflawInfo.CalFeatures();
                            preflawInfo.imgChannel = defect.imgchannel;
                            defectData.preFlawInfos.Add(preflawInfo);
                        }

                        // Length is twice Length1, rounded: Length1 62.345 gives 124.69.
                        defectData.PixelValue = Math.Round(Length1 * 2, 2);
                        defectData.RealValue = defectData.PixelValue * defect.SizeKValue + defect.SizeBValue;

                        if (defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp)
                        {
                            defectData.Found = true;
                            if (AppCfg.Cfg.showMode)
                            {
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "矩形长";
                                flawInfo.hRegion = ThresholdImage.Clone();
                                flawInfo.CalFeatures();
                                flawInfo.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flawInfo);
                            }
                        }

                        defectData.meaData.PixelValue = defectData.PixelValue;
                        defectData.meaData.RealValue = defectData.RealValue;
                        defectData.meaData.Row = ThresholdImage.Row - 20;
                        defectData.meaData.Col = ThresholdImage.Column - 20;
                        defectData.meaData.hObjects.Add(ThresholdImage.Clone());

                        result = true;
                    }
                }
                else if (defect.MeaType == MeaShapeType.矩形宽)
                {
                    if (Num > 0)
                    {
                        HRegion Region = ConnectedRegions.SelectObj(1);

                        HImage ReducedImage = image.ReduceDomain(Region);
                        HRegion ThresholdImage = ReducedImage.Threshold(defect.ThreDown, defect.ThreUp);
                        ThresholdImage = ThresholdImage.ClosingCircle(3.5).OpeningCircle(3.5);
                        ThresholdImage = ThresholdImage.Connection();
                        ThresholdImage = ThresholdImage.SelectShape("area", "and", defect.AreaDown, defect.AreaUp);
                        ThresholdImage = ThresholdImage.Union1();
                        ThresholdImage.SmallestRectangle2(out HTuple Row, out HTuple Column, out HTuple Phi,
                            out HTuple Length1, out HTuple Length2);

                        if (AppCfg.Cfg.showMode)
                        {
                            PreFlawInfo preflawInfo = new PreFlawInfo();
                            preflawInfo.desc = "静态";
                            preflawInfo.hRegion = ThresholdImage.Clone();
                            preflawInfo.CalFeatures();
                            preflawInfo.imgChannel = defect.imgchannel;
                            defectData.preFlawInfos.Add(preflawInfo);
                        }

                        // Width is twice Length2, the short half-side, after the same steps as the
                        // length measurement.
                        defectData.PixelValue = Math.Round(Length2 * 2, 2);
                        defectData.RealValue = defectData.PixelValue * defect.SizeKValue + defect.SizeBValue;

                        if (defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp)
                        {
                            defectData.Found = true;
                            if (AppCfg.Cfg.showMode)
                            {
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "矩形宽";
                                flawInfo.hRegion = ThresholdImage.Clone();
                                flawInfo.CalFeatures();
                                flawInfo.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flawInfo);
                            }
                        }

                        defectData.meaData.PixelValue = defectData.PixelValue;
                        defectData.meaData.RealValue = defectData.RealValue;
                        defectData.meaData.Row = ThresholdImage.Row - 20;
                        defectData.meaData.Col = ThresholdImage.Column - 20;
                        defectData.meaData.hObjects.Add(ThresholdImage.Clone());

                        result = true;
                    }
                }
                
                else if (defect.MeaType == MeaShapeType.直线角度)
                {
                    // Line angle needs exactly two parts, sorted by first-point row, so part 1 is
                    // the upper one.
                    if (Num == 2)
                    {
                        HTuple Width, Height;
                        image.GetImageSize(out Width, out Height);

                        HXLDCont line1 = null;
                        ConnectedRegions = ConnectedRegions.SortRegion("first_point", "true", "row");
                        HXLDCont line2;
                        // 将仿射变换后的标准最小框进行可视化 
                        ConnectedRegions.SelectObj(1).SmallestRectangle2(out double Row1, out double Column1, out double Phi, out double Length1, out double Length2);
                        double Row11 = Row1 - Length1 * (new HTuple(Phi)).TupleSin();
                        double Column11 = Column1 + Length1 * (new HTuple(Phi)).TupleCos();
                        double Row12 = Row1 + Length1 * (new HTuple(Phi)).TupleSin();
                        double Column12 = Column1 - Length1 * (new HTuple(Phi)).TupleCos();
                        HRegion RegionLine = new HRegion();
                        RegionLine.GenRegionLine(Row11, Column11, Row12, Column12);

                        RegionLine.GetRegionPoints(out HTuple Rows, out HTuple Columns);
                        // EdgeDir1 picks how the measuring angle is derived from Phi: horizontal
                        // subtracts pi/2, vertical shifts toward 0 as in the vertical distance
                        // case, and any other value leaves angle 0.
                        double angle1 = 0;
                        if (defect.EdgeDir1 == EdgeDir.水平)
                        {
                            angle1 = Phi - 0.5 * Math.PI;
                        }
                        else if (defect.EdgeDir1 == EdgeDir.垂直)
                        {
                            if (Phi > 0)
                            {
                                angle1 = Phi - 0.5 * Math.PI;
                            }
                            else
                            {
                                angle1 = Phi + 0.5 * Math.PI;
                            }
                        }

                        string select_type1 = "";
                        if (defect.EdgePola1 == EdgePolarity.白到黑)
                        {
                            select_type1 = "negative";
                        }
                        else
                        {
                            select_type1 = "positive";
                        }

                        string find_edge1 = "";
                        if (defect.SeleType1 == SelectType.第一个)
                        {
                            find_edge1 = "first";
                        }
                        else
                        {
                            find_edge1 = "last";
                        }
                        HTuple Row_t_left_bk = new HTuple();
                        HTuple Column_t_left_bk = new HTuple();
                        int NumRow_left_bk = 0;
                        for (int i = 0; i < Rows.TupleLength(); i += 5)
                        {
                            HMeasure Measure = new HMeasure();
                            // Here the measuring rectangles' half-width is EdgeWidth1 instead of a
                            // fixed 5.
                            Measure.GenMeasureRectangle2(Rows[i].D, Columns[i].D, angle1, Length2, defect.EdgeWidth1, Width, Height, "nearest_neighbor");
                            Measure.MeasurePos(image, 1, defect.EdgeThre, select_type1, find_edge1, out HTuple RowEdge, out HTuple ColEdge, out HTuple Amplitude, out HTuple Distance);

                            if (RowEdge.TupleLength() > 0)
                            {
                                Row_t_left_bk[NumRow_left_bk] = RowEdge[0];
                                Column_t_left_bk[NumRow_left_bk] = ColEdge[0];
                                NumRow_left_bk += 1;
                            }

                            Measure.Dispose();
                            Measure = null;
                            ColEdge.Dispose();
                            ColEdge = null;
                            Amplitude.Dispose();
                            Amplitude = null;
                            Distance.Dispose();
                            Distance = null;
                        }

                        HRegion RegionR;
                        PreFlawInfo preflawInfo;
                        if (Row_t_left_bk.TupleLength() > 2)
                        {
                            line1 = new HXLDCont();
                            line1.GenContourPolygonXld(Row_t_left_bk, Column_t_left_bk);
                            if (AppCfg.Cfg.showMode)
                            {
                                RegionR = new HRegion();
                                RegionR.GenEmptyRegion();
                                RegionR.GenRegionPolygon(Row_t_left_bk, Column_t_left_bk);
                                defectData.meaData.Row = RegionR.Row - 20;
                                defectData.meaData.Col = RegionR.Column - 20;
                                defectData.meaData.hObjects.Add(RegionR.Clone());

                                preflawInfo = new PreFlawInfo();
                                preflawInfo.desc = "静态";
                                preflawInfo.hRegion = RegionR;
                                preflawInfo.CalFeatures();
                                preflawInfo.imgChannel = defect.imgchannel;
                                defectData.preFlawInfos.Add(preflawInfo);
                            }
                        }
                        else { return false; }

                        ConnectedRegions.SelectObj(2).SmallestRectangle2(out Row1, out Column1, out Phi, out Length1, out Length2);
                        Row11 = Row1 - Length1 * (new HTuple(Phi)).TupleSin();
                        Column11 = Column1 + Length1 * (new HTuple(Phi)).TupleCos();
                        Row12 = Row1 + Length1 * (new HTuple(Phi)).TupleSin();
                        Column12 = Column1 - Length1 * (new HTuple(Phi)).TupleCos();
                        HRegion RegionLine2 = new HRegion();
                        RegionLine2.GenRegionLine(Row11, Column11, Row12, Column12);

                        RegionLine2.GetRegionPoints(out Rows, out Columns);
                        double angle2 = 0;
                        if (defect.EdgeDir1 == EdgeDir.水平)
                        {
                            angle2 = Phi - 0.5 * Math.PI;
                        }
                        else if (defect.EdgeDir1 == EdgeDir.垂直)
                        {
                            if (Phi > 0)
                            {
                                angle2 = Phi - 0.5 * Math.PI;
                            }
                            else
                            {
                                angle2 = Phi + 0.5 * Math.PI;
                            }
                        }

                        string select_type2 = "";
                        if (defect.EdgePola2 == EdgePolarity.白到黑)
                        {
                            select_type2 = "negative";
                        }
                        else
                        {
                            select_type2 = "positive";
                        }

                        string find_edge2 = "";
                        if (defect.SeleType2 == SelectType.第一个)
                        {
                            find_edge2 = "first";
                        }
                        else
                        {
                            find_edge2 = "last";
                        }
                        HTuple Row_t_right_bk = new HTuple();
                        HTuple Column_t_right_bk = new HTuple();
                        int NumRow_right_bk = 0;

                        for (int i = 0; i < Rows.TupleLength(); i += 5)
                        {
                            HMeasure Measure = new HMeasure();
                            // The second line's measuring rectangles use EdgeWidth2 as half-width.
                            Measure.GenMeasureRectangle2(Rows[i].D, Columns[i].D, angle2, Length2, defect.EdgeWidth2, Width, Height, "nearest_neighbor");
                            Measure.MeasurePos(image, 1, defect.EdgeThre, select_type2, find_edge2, out HTuple RowEdge, out HTuple ColEdge, out HTuple Amplitude, out HTuple Distance);

                            if (RowEdge.TupleLength() > 0)
                            {
                                Row_t_right_bk[NumRow_right_bk] = RowEdge[0];
                                Column_t_right_bk[NumRow_right_bk] = ColEdge[0];
                                NumRow_right_bk += 1;
                            }

                            Measure.Dispose();
                            Measure = null;
                            ColEdge.Dispose();
                            ColEdge = null;
                            Amplitude.Dispose();
                            Amplitude = null;
                            Distance.Dispose();
                            Distance = null;
                        }
                        if (Row_t_right_bk.TupleLength() > 2)
                        {
                            line2 = new HXLDCont();
                            line2.GenContourPolygonXld(Row_t_right_bk, Column_t_right_bk);
                            if (AppCfg.Cfg.showMode)
                            {
                                HRegion Region = new HRegion();
                                Region.GenEmptyRegion();
                                Region.GenRegionPolygon(Row_t_right_bk, Column_t_right_bk);

                                defectData.meaData.hObjects.Add(Region.Clone());

                                preflawInfo = new PreFlawInfo();
                                preflawInfo.desc = "静态";
                                preflawInfo.hRegion = Region;
                                preflawInfo.CalFeatures();
                                preflawInfo.imgChannel = defect.imgchannel;
                                defectData.preFlawInfos.Add(preflawInfo);
                            }
                        }
                        else { return false; }

                        if (line1 != null && line2 != null)
                        {
                            line1.FitLineContourXld("tukey", -1, 0, 5, 2, out HTuple RowBegin,
                                 out HTuple ColBegin, out HTuple RowEnd, out HTuple ColEnd, out HTuple Nr, out HTuple Nc, out HTuple Dist);

                            line2.FitLineContourXld("tukey", -1, 0, 5, 2, out HTuple RowBegin1,
                                out HTuple ColBegin1, out HTuple RowEnd1, out HTuple ColEnd1, out HTuple Nr1, out HTuple Nc1, out HTuple Dist1);

                            // AngleLl returns the angle from the first fitted line to the second
                            // in radians, between -pi and pi; it is converted to degrees and
                            // compared directly, without the K and B scale. Example: 0.0349
                            // radians gives 2.0 degrees.
                            double lineAngle = HMisc.AngleLl(RowBegin, ColBegin, RowEnd, ColEnd, RowBegin1, ColBegin1, RowEnd1, ColEnd1);

                            defectData.PixelValue = (double)(new HTuple(lineAngle)).TupleDeg();

                            defectData.PixelValue = Math.Round(defectData.PixelValue, 2);
                            defectData.RealValue = defectData.PixelValue;
                            if (defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp)
                            {
                                defectData.Found = true;
                                if (AppCfg.Cfg.showMode)
                                {
                                    FlawInfo flawInfo = new FlawInfo();
                                    flawInfo.desc = "角度错误";
                                    flawInfo.CalFeatures();
                                    flawInfo.imgChannel = defect.imgchannel;
                                    defectData.flawInfos.Add(flawInfo);
                                }
                            }

                            defectData.meaData.PixelValue = defectData.PixelValue;
                            defectData.meaData.RealValue = defectData.RealValue;

                            result = true;
                        }
                    }
                }
                
                else if (defect.MeaType == MeaShapeType.圆心距)
                {
                    // 两个区域内各拟合一个圆，测量两圆心的距离
                    if (Num == 2)
                    {
                        // Each of the two parts gets its own threshold, smoothing,
                        // largest-component selection and circle fit; the centres are stored and
                        // the shapes merged for display.
                        double[] CenterRow = new double[2], CenterCol = new double[2];
                        HRegion Circles = new HRegion();
                        Circles.GenEmptyRegion();
                        for (int i = 0; i < 2; i++)
                        {
                            HImage ReducedImage = image.ReduceDomain(ConnectedRegions.SelectObj(i + 1));
                            HRegion ThresholdImage = ReducedImage.Threshold(defect.ThreDown, defect.ThreUp);
                            ThresholdImage = ThresholdImage.ClosingCircle(3.5).OpeningCircle(3.5);
                            ThresholdImage = ThresholdImage.Connection();
                            ThresholdImage = ThresholdImage.SelectShapeStd("max_area", 70);
                            // 获取轮廓后使用geotukey方式拟合圆
                            HXLDCont ContourImage = ThresholdImage.GenContourRegionXld("border");
                            ContourImage.FitCircleContourXld("geotukey", -1, 0, 0, 3, 2,
                              out HTuple Row, out HTuple Column, out HTuple Radius, out HTuple StartPhi, out HTuple EndPhi, out HTuple PointOrder);
                            CenterRow[i] = Row;
                            CenterCol[i] = Column;
                            Circles = Circles.Union2(ThresholdImage);
                        }

                        if (AppCfg.Cfg.showMode)
                        {
                            PreFlawInfo preflawInfo = new PreFlawInfo();
                            preflawInfo.desc = "静态";
                            preflawInfo.hRegion = Circles.Clone();
                            preflawInfo.CalFeatures();
                            preflawInfo.imgChannel = defect.imgchannel;
                            defectData.preFlawInfos.Add(preflawInfo);
                        }

                        // Euclidean distance between the two centres, rounded to two decimals:
                        // (100, 100) and (130, 140) give 50.
                        defectData.PixelValue = Math.Round(Math.Sqrt(Math.Pow(CenterRow[0] - CenterRow[1], 2) + Math.Pow(CenterCol[0] - CenterCol[1], 2)), 2);
                        defectData.RealValue = defectData.PixelValue * defect.SizeKValue + defect.SizeBValue;

                        if (defectData.RealValue < defect.RealSizeDown || defectData.RealValue > defect.RealSizeUp)
                        {
                            defectData.Found = true;
                            if (AppCfg.Cfg.showMode)
                            {
                                FlawInfo flawInfo = new FlawInfo();
                                flawInfo.desc = "圆心距";
                                flawInfo.hRegion = Circles.Clone();
                                flawInfo.CalFeatures();
                                flawInfo.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flawInfo);
                            }
                        }

                        defectData.meaData.PixelValue = defectData.PixelValue;
                        defectData.meaData.RealValue = defectData.RealValue;
                        defectData.meaData.Row = Circles.Row - 20;
                        defectData.meaData.Col = Circles.Column - 20;
                        defectData.meaData.hObjects.Add(Circles.Clone());

                        result = true;
                    }
                }
            }
            catch (Exception ex) { AppLog.Error("FindGrayDefect Error:" + ex.ToString()); }
            // ProcTime is set after the try, so it is also recorded when an exception was logged.
            defectData.ProcTime = t.GetTime();

            return result;
        }

        /// <summary>
        /// 计算矫正后裁切区域
        /// </summary>
        /// <param name="row1">原始类ROI row1</param>
        /// <param name="col1">原始类ROI col1</param>
        /// <param name="row2">原始类ROI row2</param>
        /// <param name="col2">原始类ROI col2</param>
        /// <param name="centerRow">裁切中心点 Row</param>
        /// <param name="centerCol">裁切中心点 Col</param>
        /// <param name="sizeW">裁切后的宽度</param>
        /// <param name="sizeH">裁切后的高度</param>
        /// <param name="newRow1">矫正后类ROI row1</param>
        /// <param name="newCol1">矫正后类ROI col1</param>
        /// <param name="newRow2">矫正后类ROI row2</param>
        /// <param name="newCol2">矫正后类ROI col2</param>
        private void GetCropPoints(double row1, double col1, double row2, double col2, double centerRow, double centerCol, int sizeW, int sizeH,
            out int newRow1, out int newCol1, out int newRow2, out int newCol2)
        {
            // Maps a rectangle from full-image coordinates into a crop window of sizeW by sizeH
            // centred on (centerRow, centerCol), widens it by 50 pixels on every side and clamps
            // it to the window. Example: centre (1000, 1500) with sizeW 800 and sizeH 600 gives
            // window origin (700, 1100); row1 760 becomes 10 and row2 900 becomes 250.
            newRow1 = 0;
            newCol1 = 0;
            newRow2 = 0;
            newCol2 = 0;
            // Integer division and the int cast truncate: sizeH 601 gives a half of 300, and
            // centerRow 1000.7 counts as 1000.
            int startRow = (int)centerRow - (sizeH / 2);
            int startCol = (int)centerCol - (sizeW / 2);

            // The upper-left corner is clamped only at 0 and the lower-right corner only at the
            // window size, so each corner is limited on one side.
            newRow1 = (int)row1 - startRow - 50;
            if (newRow1 < 0)
                newRow1 = 0;
            newCol1 = (int)col1 - startCol - 50;
            if (newCol1 < 0)
                newCol1 = 0;
            newRow2 = (int)row2 - startRow + 50;
            if (newRow2 > sizeH)
                newRow2 = sizeH;
            newCol2 = (int)col2 - startCol + 50;
            if (newCol2 > sizeW)
                newCol2 = sizeW;
        }
    }
}
