using HalconDotNet;
using Sense.Algorithm.Comm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace SenseAlgorithm.Tests
{
    /// <summary>
    /// DefectTool's blob checks (FindBlobDefectByThre, FindBlobDefect, FindBlobDefectByDyn) as
    /// SmallInfoMap calls them: the channel image, the inspected region, and for the colour modes
    /// the channel's space images [grey, R, G, B, H, S, V]. Images are 100 x 100, grey 128, the
    /// region is rows/cols 10..89; the spot is 8 x 8 px (64 px) at rows 40..47, cols 50..57.
    /// Show mode is on so that the defect region is reported; the checks swallow their exceptions
    /// into AppLog (standard error), which each call asserts stayed empty.
    /// </summary>
    public class BlobDefectTests : IDisposable
    {
        private readonly bool oldShowMode;
        private readonly TextWriter oldError = Console.Error;
        private readonly StringWriter error = new StringWriter();
        private readonly HRegion region = new HRegion(10, 10, 89, 89);

        public BlobDefectTests()
        {
            _ = AppCfg.Instance;
            oldShowMode = AppCfg.Cfg.showMode;
            AppCfg.Cfg.showMode = true;
            Console.SetError(error);
        }

        public void Dispose()
        {
            AppCfg.Cfg.showMode = oldShowMode;
            Console.SetError(oldError);
        }

        /// <summary>A 100 x 100 bgr image: background grey 128, the pixels where paint gives a colour take it.</summary>
        private static HImage Image(Func<int, int, (byte B, byte G, byte R)?> paint = null)
        {
            byte[] bgr = new byte[100 * 100 * 3];
            for (int r = 0; r < 100; r++)
                for (int c = 0; c < 100; c++)
                {
                    (byte B, byte G, byte R) v = paint?.Invoke(r, c) ?? ((byte)128, (byte)128, (byte)128);
                    int i = (r * 100 + c) * 3;
                    (bgr[i], bgr[i + 1], bgr[i + 2]) = (v.B, v.G, v.R);
                }
            GCHandle handle = GCHandle.Alloc(bgr, GCHandleType.Pinned);
            try
            {
                HImage image = new HImage();
                image.GenImageInterleaved(handle.AddrOfPinnedObject(), "bgr", 100, 100, -1, "byte", 100, 100, 0, 0, -1, 0);
                return image;
            }
            finally { handle.Free(); }
        }

        private static bool InSpot(int r, int c) => r >= 40 && r <= 47 && c >= 50 && c <= 57;

        /// <summary>Grey image with a dark (40) spot, or without one.</summary>
        private static HImage Grey(bool spot) => Image((r, c) => spot && InSpot(r, c) ? ((byte)40, (byte)40, (byte)40) : null).Rgb1ToGray();

        /// <summary>The channel's space images as the host makes them: grey, R, G, B, H, S, V.</summary>
        private static List<HImage> SpaceImages(HImage colour)
        {
            HOperatorSet.Decompose3(colour, out HObject r, out HObject g, out HObject b);
            HOperatorSet.TransFromRgb(r, g, b, out HObject h, out HObject s, out HObject v, "hsv");
            return new List<HImage> { colour.Rgb1ToGray(), new HImage(r), new HImage(g), new HImage(b), new HImage(h), new HImage(s), new HImage(v) };
        }

        /// <summary>A static grey check 0..80 with an area rule from 30 px and no shape condition.</summary>
        private static DefectInfo Static() => new DefectInfo
        {
            enabled = true, imgchannel = 1, thresholdType = ThresholdType.普通, thresholddown = 0, thresholdup = 80,
            area = 30, areaUp = 100000, Condition = ConditionType.关闭, colorPlus = { new ColorPlus() }
        };

        /// <summary>A dynamic check 15 x 15, offset 20, with an area rule from 30 px and no shape condition.</summary>
        private static DefectInfo Dynamic(FunType funType, DefectContrast contrast) => new DefectInfo
        {
            funenable = true, imgchannel = 1, funtype = funType, contrast = contrast, matrixwidth = 15, matrixheight = 15,
            threfun = 20, areafun = 30, Condition = ConditionType.关闭, colorPlus = { new ColorPlus() }
        };

        private DefectData Blob(DefectInfo defect, HImage image, List<HImage> spaceImages = null)
        {
            new DefectTool().FindBlobDefect(defect, region, region, image, new List<HImage> { image }, out DefectData data, spaceImages, 0, 0, 100, 100);
            Assert.Equal("", error.ToString());
            return data;
        }

        /// <summary>The reported region is the 8 x 8 spot.</summary>
        private static void AssertSpot(DefectData data)
        {
            Assert.True(data.Found);
            int area = data.DefectRegion.AreaCenter(out double row, out double col);
            Assert.Equal((64, 43.5, 53.5), (area, row, col));
        }

        // ---- issue 3: FindBlobDefectByThre ----

        private DefectData Thre(double area, HImage image)
        {
            ThreDefectInfo defect = new ThreDefectInfo { enabled = true, imgchannel = 1, thresholddown = 0, thresholdup = 80, area = area, areaUp = 100000 };
            new DefectTool().FindBlobDefectByThre(defect, region, image.ReduceDomain(region), out DefectData data);
            Assert.Equal("", error.ToString());
            return data;
        }

        [Fact]
        public void ByThre_FindsTheDarkSpot_AndNothingOnTheCleanImage()
        {
            AssertSpot(Thre(30, Grey(true)));
            Assert.False(Thre(30, Grey(false)).Found);
        }

        [Fact]
        public void ByThre_SpotJustUnderTheArea_IsNotReported()
        {
            Assert.True(Thre(64, Grey(true)).Found);
            Assert.False(Thre(65, Grey(true)).Found);
        }

        // ---- issue 7, job 1: FindBlobDefect ----

        [Fact]
        public void Blob_StaticPart_FindsTheDarkSpot_AndNothingOnTheCleanImage()
        {
            DefectData data = Blob(Static(), Grey(true));
            AssertSpot(data);
            Assert.Equal("静态面积", data.funtype);
            Assert.False(Blob(Static(), Grey(false)).Found);
        }

        /// <summary>
        /// Mean, Median and Gray compare the filtered image with the original in HALCON's operand
        /// order (halcon-calls.md §7.2), so "light" (亮瑕疵) picks the pixels darker than the local
        /// background; Standard and Average threshold the original itself.
        /// </summary>
        [Theory]
        [InlineData(FunType.Mean, DefectContrast.亮瑕疵)]
        [InlineData(FunType.Median, DefectContrast.亮瑕疵)]
        [InlineData(FunType.Gray, DefectContrast.亮瑕疵)]
        [InlineData(FunType.Standard, DefectContrast.暗瑕疵)]
        [InlineData(FunType.Average, DefectContrast.暗瑕疵)]
        public void Blob_DynamicPart_EachFunType_FindsTheDarkSpot_AndNothingOnTheCleanImage(FunType funType, DefectContrast contrast)
        {
            DefectData data = Blob(Dynamic(funType, contrast), Grey(true));
            AssertSpot(data);
            Assert.Equal("动态面积", data.funtype);
            Assert.False(Blob(Dynamic(funType, contrast), Grey(false)).Found);
        }

        /// <summary>
        /// The red spot (R 200, G 40, B 40: grey 88, H 0, S 204, V 200) and an orange one (R 150,
        /// G 80, B 0: grey 92, H 23, S 255, V 150) at cols 20..27, on grey 128. The grey range
        /// 200..100 wraps to 0..100 plus 200..255 and takes both; the RGB limits take both; the HSV
        /// limits (H 240..10 wraps) take the red one only, and so does Plus, which chains all six.
        /// </summary>
        [Theory]
        [InlineData(ThresholdType.循环, 200, 100, 2)]
        [InlineData(ThresholdType.颜色RGB, 0, 10, 2)]
        [InlineData(ThresholdType.颜色HSV, 0, 10, 1)]
        [InlineData(ThresholdType.颜色Plus, 0, 10, 1)]
        public void Blob_EachThresholdType_FindsItsSpots_AndNothingOnTheCleanImage(ThresholdType type, int down, int up, int count)
        {
            DefectInfo defect = Static();
            (defect.thresholdType, defect.thresholddown, defect.thresholdup) = (type, down, up);
            defect.colorPlus[0] = new ColorPlus
            {
                threDownR = 150, threUpR = 255, threDownG = 0, threUpG = 80, threDownB = 0, threUpB = 80,
                threDownH = 240, threUpH = 10, threDownS = 150, threUpS = 255, threDownV = 150, threUpV = 255
            };
            List<HImage> spots = SpaceImages(Image((r, c) => InSpot(r, c) ? ((byte)40, (byte)40, (byte)200)
                : r >= 40 && r <= 47 && c >= 20 && c <= 27 ? ((byte)0, (byte)80, (byte)150) : null));
            DefectData data = Blob(defect, spots[0], spots);
            Assert.True(data.Found);
            Assert.Equal((count, 64 * count), (data.DefectCount, (int)data.DefectRegion.Area));
            if (count == 1)
                AssertSpot(data);
            List<HImage> clean = SpaceImages(Image());
            Assert.False(Blob(defect, clean[0], clean).Found);
        }

        /// <summary>An RGB check given only the grey space image fails, and the failure is reported as a defect.</summary>
        [Fact]
        public void Blob_FailedCheck_IsReportedAsDefect()
        {
            DefectInfo defect = Static();
            defect.thresholdType = ThresholdType.颜色RGB;
            Assert.True(new DefectTool().FindBlobDefect(defect, region, region, Grey(false), new List<HImage> { Grey(false) }, out DefectData data, new List<HImage> { Grey(false) }));
            Assert.True(data.Found);
        }

        [Fact]
        public void Blob_AreaReverse_ReportsWhenNoSpotPasses()
        {
            DefectInfo defect = Static();
            defect.areaReverse = true;
            DefectData clean = Blob(defect, Grey(false));
            Assert.True(clean.Found);
            Assert.Equal("静态面积取反", clean.funtype);
            Assert.False(Blob(defect, Grey(true)).Found);
        }

        /// <summary>
        /// The spot (circularity about 0.8, rect2_len1 4.5) and a 2 x 30 px line (circularity
        /// about 0.1, rect2_len1 15) below it. A circularity limit 0.5..1 keeps the spot only; with
        /// any-condition and a rect2_len1 limit 10..100 as well, each passes on one feature.
        /// </summary>
        [Theory]
        [InlineData(ConditionType.满足所有, false, 1)]
        [InlineData(ConditionType.满足任意一个, true, 2)]
        public void Blob_ShapeFeatureLimits_UnderEachCondition(ConditionType condition, bool len1Limit, int count)
        {
            DefectInfo defect = Static();
            defect.Condition = condition;
            (defect.CircularityEnable, defect.CircularityDown, defect.CircularityUp) = (true, 0.5, 1);
            (defect.Rect2_len1Enable, defect.Rect2_len1Down, defect.Rect2_len1Up) = (len1Limit, 10, 100);
            HImage image = Image((r, c) => InSpot(r, c) || (r >= 60 && r <= 61 && c >= 30 && c <= 59) ? ((byte)40, (byte)40, (byte)40) : null).Rgb1ToGray();
            DefectData data = Blob(defect, image);
            Assert.True(data.Found);
            Assert.Equal(count, data.DefectCount);
            if (count == 1)
                AssertSpot(data);
        }

        /// <summary>
        /// A spot at the region's left side (cols 12..19) is moved out by OffSetValue 12 onto cols
        /// 0..7, outside the region, and kept only if the grey there lies in 150..255.
        /// </summary>
        [Theory]
        [InlineData(200, true)]
        [InlineData(128, false)]
        public void Blob_NeighbourCheck_KeepsTheSpotOnlyIfItsNeighbourIsInRange(byte neighbour, bool found)
        {
            DefectInfo defect = Static();
            (defect.NeiberEnabled, defect.OffSetValue, defect.NeiberThreDown, defect.NeiberThreUp) = (true, 12, 150, 255);
            HImage image = Image((r, c) => r >= 40 && r <= 47 && c >= 12 && c <= 19 ? ((byte)40, (byte)40, (byte)40)
                : c < 10 ? (neighbour, neighbour, neighbour) : null).Rgb1ToGray();
            Assert.Equal(found, Blob(defect, image).Found);
        }

        /// <summary>The red spot is found in grey; a space rule on the red image keeps it only if it is brighter there.</summary>
        [Theory]
        [InlineData(LogicType.亮, true)]
        [InlineData(LogicType.暗, false)]
        public void Blob_SpaceLogic_OnTheRedImage(LogicType logic, bool found)
        {
            DefectInfo defect = Static();
            defect.thresholdup = 100;
            defect.SpaceLogics.Add(new SpaceLogic { logicType = logic, imageSpace = ImageSpace.红, logicvalue = 20 });
            List<HImage> spaces = SpaceImages(Image((r, c) => InSpot(r, c) ? ((byte)40, (byte)40, (byte)200) : null));
            Assert.Equal(found, Blob(defect, spaces[0], spaces).Found);
        }

        // ---- issue 7, job 2: FindBlobDefectByDyn ----

        [Fact]
        public void ByDyn_FindsTheDarkSpot_AndNothingOnTheCleanImage()
        {
            DynDefectInfo defect = new DynDefectInfo
            {
                enabled = true, imgchannel = 1, funtype = FunType.Mean, contrast = DefectContrast.亮瑕疵,
                matrixwidth = 15, matrixheight = 15, threfun = 20, areaUp = 30, num1 = 0
            };
            new DefectTool().FindBlobDefectByDyn(defect, region, Grey(true).ReduceDomain(region), out DefectData data);
            AssertSpot(data);
            new DefectTool().FindBlobDefectByDyn(defect, region, Grey(false).ReduceDomain(region), out DefectData clean);
            Assert.False(clean.Found);
            Assert.Equal("", error.ToString());
        }
    }
}
