using HalconDotNet;
using Sense.Algorithm.Comm;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace SenseAlgorithm.Tests
{
    /// <summary>
    /// DefectTool's measurement check (FindMeasureDefect, each MeaShapeType), the bond-wire check
    /// with the colour classifier (FindLineDefect) and the three pseudo-line checks, on images
    /// made here. The regions are given in model coordinates with the match at the model pose,
    /// as ProcSmall passes them.
    /// </summary>
    public class MeasureLineDefectTests
    {
        private readonly DefectTool tool = new DefectTool();

        public MeasureLineDefectTests()
        {
            // AppCfg.Cfg (showMode) reads the singleton, which must exist first.
            _ = AppCfg.Instance;
        }

        /// <summary>A grey image of w x h, bright (200) where bright(row, col) holds, dark (30) elsewhere.</summary>
        private static HImage Gray(int w, int h, Func<int, int, bool> bright)
        {
            var pix = new byte[w * h];
            for (int r = 0; r < h; r++)
                for (int c = 0; c < w; c++) pix[r * w + c] = bright(r, c) ? (byte)200 : (byte)30;
            var handle = GCHandle.Alloc(pix, GCHandleType.Pinned);
            try
            {
                var img = new HImage();
                img.GenImage1("byte", w, h, handle.AddrOfPinnedObject());
                return img;
            }
            finally { handle.Free(); }
        }

        /// <summary>An RGB image of w x h with the colour rgb(row, col) at each pixel.</summary>
        private static HImage Rgb(int w, int h, Func<int, int, (byte R, byte G, byte B)> rgb)
        {
            var pix = new byte[w * h * 3];
            for (int r = 0; r < h; r++)
                for (int c = 0; c < w; c++)
                {
                    var p = rgb(r, c);
                    int i = 3 * (r * w + c);
                    pix[i] = p.R; pix[i + 1] = p.G; pix[i + 2] = p.B;
                }
            var handle = GCHandle.Alloc(pix, GCHandleType.Pinned);
            try
            {
                var img = new HImage();
                img.GenImageInterleaved(handle.AddrOfPinnedObject(), "rgb", w, h, 0, "byte", w, h, 0, 0, 8, 0);
                return img;
            }
            finally { handle.Free(); }
        }

        private static HRegion Rect2(double row, double col, double phi, double len1, double len2)
        {
            var region = new HRegion();
            region.GenRectangle2(row, col, phi, len1, len2);
            return region;
        }

        /// <summary>The match at the model pose: the regions stay where they are.</summary>
        private static TransInfo AtModel() => new TransInfo();

        [Theory]
        [InlineData(0.70, 0.90, false)]
        [InlineData(0.85, 1.00, true)]
        [InlineData(0.60, 0.75, true)]
        public void CircleDiameterIsMeasuredAndCheckedAgainstTheRealRange(double down, double up, bool found)
        {
            // A disc of radius 40 (diameter 80 px) at (100, 100); 0.01 mm a pixel gives 0.8.
            HImage image = Gray(200, 200, (r, c) => (r - 100) * (r - 100) + (c - 100) * (c - 100) <= 1600);
            var info = new MeasureInfo
            {
                MeaType = MeaShapeType.圆直径, ThreDown = 128, ThreUp = 255,
                SizeKValue = 0.01, SizeBValue = 0, RealSizeDown = down, RealSizeUp = up
            };

            tool.FindMeasureDefect(AtModel(), info, new HRegion(40, 40, 160, 160), image, out DefectData data);

            Assert.InRange(data.PixelValue, 79, 81);
            Assert.Equal(data.PixelValue * 0.01, data.RealValue, 9);
            Assert.Equal(found, data.Found);
        }

        [Theory]
        [InlineData(EdgeDir.水平)]
        [InlineData(EdgeDir.垂直)]
        public void ParallelEdgeDistanceIsTheGapBetweenTwoBars(EdgeDir dir)
        {
            // Two bright bars across the image, rows 40..59 and 100..119: the gap between the
            // lower edge of the first (59.5) and the upper edge of the second (99.5) is 40 px.
            // Each measuring region holds one of those edges. For 垂直 the picture is transposed.
            bool vertical = dir == EdgeDir.垂直;
            Func<int, bool> bar = x => (x >= 40 && x <= 59) || (x >= 100 && x <= 119);
            HImage image = Gray(240, 240, (r, c) => bar(vertical ? c : r));
            HRegion first = vertical ? new HRegion(20, 50, 220, 70) : new HRegion(50, 20, 70, 220);
            HRegion second = vertical ? new HRegion(20, 90, 220, 110) : new HRegion(90, 20, 110, 220);
            var info = new MeasureInfo
            {
                MeaType = MeaShapeType.平行边距离, EdgeDir = dir, EdgeThre = 20,
                EdgePola1 = EdgePolarity.白到黑, EdgePola2 = EdgePolarity.黑到白,
                SeleType1 = SelectType.第一个, SeleType2 = SelectType.第一个,
                SizeKValue = 1, SizeBValue = 0, RealSizeDown = 30, RealSizeUp = 35
            };

            bool ok = tool.FindMeasureDefect(AtModel(), info, first.Union2(second), image, out DefectData data);

            Assert.True(ok);
            Assert.InRange(data.PixelValue, 39.5, 40.5);
            Assert.True(data.Found);
        }

        [Theory]
        [InlineData(MeaShapeType.矩形长, 61, true)]
        [InlineData(MeaShapeType.矩形宽, 21, false)]
        [InlineData(MeaShapeType.直线角度, -30, true)]
        public void OtherShapeTypesMeasureTheirValue(MeaShapeType type, double expected, bool found)
        {
            // 矩形长/宽: a bright bar of cols 70..130 and rows 90..110 (61 x 21 px) in one region,
            // measured within a pixel. 直线角度: a horizontal edge (bright above row 60) in a
            // first region and, below it, an edge falling at 30 degrees to the right (bright above
            // it) in a second, turned region; the angle from the first line to the second is -30
            // degrees. The real range 15..40 (k 1, b 0) holds only 矩形宽's value.
            HImage image;
            HRegion region;
            double s = Math.Sin(Math.PI / 6), co = Math.Cos(Math.PI / 6);
            if (type == MeaShapeType.直线角度)
            {
                image = Gray(200, 240, (r, c) => r < 60 || (r >= 80 && (r - 140) * co - (c - 100) * s < 0));
                region = new HRegion(50, 30, 70, 170).Union2(Rect2(140, 100, -Math.PI / 6, 70, 10));
            }
            else
            {
                image = Gray(200, 200, (r, c) => r >= 90 && r <= 110 && c >= 70 && c <= 130);
                region = new HRegion(60, 40, 140, 160);
            }
            var info = new MeasureInfo
            {
                MeaType = type, ThreDown = 128, ThreUp = 255, AreaDown = 100, AreaUp = 100000,
                EdgeDir1 = EdgeDir.水平, EdgeThre = 20, EdgeWidth1 = 3, EdgeWidth2 = 3,
                EdgePola1 = EdgePolarity.白到黑, EdgePola2 = EdgePolarity.白到黑,
                SeleType1 = SelectType.第一个, SeleType2 = SelectType.第一个,
                SizeKValue = 1, SizeBValue = 0, RealSizeDown = 15, RealSizeUp = 40
            };

            tool.FindMeasureDefect(AtModel(), info, region, image, out DefectData data);

            Assert.InRange(data.PixelValue, expected - 1, expected + 1);
            Assert.Equal(found, data.Found);
        }

        [Theory]
        [InlineData(0.50, 0.60, true)]
        [InlineData(0.75, 0.85, false)]
        public void CircleCentreDistanceIsMeasuredBetweenTwoRegions(double down, double up, bool found)
        {
            // Two discs of radius 20 at (100, 60) and (100, 140), 80 px apart, each in its own
            // region; 0.01 mm a pixel gives 0.8.
            HImage image = Gray(200, 200, (r, c) => (r - 100) * (r - 100) + Math.Min((c - 60) * (c - 60), (c - 140) * (c - 140)) <= 400);
            var info = new MeasureInfo
            {
                MeaType = MeaShapeType.圆心距, ThreDown = 128, ThreUp = 255,
                SizeKValue = 0.01, SizeBValue = 0, RealSizeDown = down, RealSizeUp = up
            };

            Assert.True(tool.FindMeasureDefect(AtModel(), info, new HRegion(70, 30, 130, 90).Union2(new HRegion(70, 110, 130, 170)), image, out DefectData data));
            Assert.InRange(data.PixelValue, 79, 81);
            Assert.Equal(data.PixelValue * 0.01, data.RealValue, 9);
            Assert.Equal(found, data.Found);
        }

        /// <summary>
        /// The bond-wire picture: a red weld disc of radius 20 at (100, 200) on a grey board and,
        /// if wired, a 7 px yellow wire from the weld down to row 350, near the side square that
        /// the check places 290 rows below and 75 columns left of the weld.
        /// </summary>
        private static HImage Weld(bool wired) => Rgb(320, 480, (r, c) =>
            (r - 100) * (r - 100) + (c - 200) * (c - 200) <= 400 ? ((byte)220, (byte)40, (byte)40)
            : wired && r >= 100 && r <= 350 && Math.Abs(c - 200) <= 3 ? ((byte)220, (byte)200, (byte)60)
            : ((byte)60, (byte)60, (byte)60));

        [Fact]
        public void LineDefectFindsAMissingBondWire()
        {
            // The classifier (3 classes: wire, weld, board) is the stand-in's .gmc beside the test.
            var mlp = new HClassMlp();
            mlp.ReadClassMlp(Path.Combine(AppContext.BaseDirectory, "data", "linedefect", "wire.gmc"));
            var info = new LinesDetectInfo { enabled = true, imgchannel = 1 };
            var all = new HRegion(0, 0, 479, 319);

            Assert.True(tool.FindLineDefect(Weld(true), info, mlp.Clone(), all, out DefectData wired));
            Assert.False(wired.Found);
            Assert.True(tool.FindLineDefect(Weld(false), info, mlp.Clone(), all, out DefectData missing));
            Assert.True(missing.Found);
        }

        [Fact]
        public void LineDefectFindsAMissingWeld()
        {
            // No weld-coloured blob: nothing is shown, which the check reports as 红色芯片缺失.
            var mlp = new HClassMlp();
            mlp.ReadClassMlp(Path.Combine(AppContext.BaseDirectory, "data", "linedefect", "wire.gmc"));
            AppCfg.Cfg.showMode = true;
            try
            {
                Assert.True(tool.FindLineDefect(Rgb(320, 480, (r, c) => ((byte)60, (byte)60, (byte)60)),
                    new LinesDetectInfo { enabled = true, imgchannel = 1 }, mlp, new HRegion(0, 0, 479, 319), out DefectData data));
                Assert.True(data.Found);
                Assert.Equal("红色芯片缺失", Assert.Single(data.flawInfos).desc);
            }
            finally { AppCfg.Cfg.showMode = false; }
        }

        /// <summary>A bright wire of rows 47..53 along cols 10..190 of a 200 x 100 image, broken at cols 75..135 if asked.</summary>
        private static HImage Wire(bool broken) =>
            Gray(200, 100, (r, c) => r >= 47 && r <= 53 && c >= 10 && c <= 190 && !(broken && c >= 75 && c <= 135));

        private static LinesDetectInfo Pseudo() => new LinesDetectInfo
        {
            enabled = true, imgchannel = 1, contrast = DefectContrast.亮瑕疵, thre = 40, openSize = 1.5,
            minArea = 1000, maxArea = 2000, lineSegLength = 20, lineWidth = 8
        };

        [Fact]
        public void PsstPointsDefectFindsABondPointOutsideItsAreaRange()
        {
            // The bright area in the region must lie within 1000..2000 px: the whole wire (about
            // 1260 px) does, the broken one (about 840 px) does not.
            var all = new HRegion(0, 0, 99, 199);
            Assert.True(tool.FindPsstPointsDefect(Wire(false), Pseudo(), all, out DefectData clean));
            Assert.False(clean.Found);
            Assert.True(tool.FindPsstPointsDefect(Wire(true), Pseudo(), all, out DefectData broken));
            Assert.True(broken.Found);
        }

        [Fact]
        public void PsstLineDefectFindsABrokenWire()
        {
            // The largest bright piece must reach 1000 px: each half of the broken wire is smaller.
            var all = new HRegion(0, 0, 99, 199);
            Assert.True(tool.FindPsstLineDefect(Wire(false), Pseudo(), all, out DefectData clean));
            Assert.False(clean.Found);
            Assert.True(tool.FindPsstLineDefect(Wire(true), Pseudo(), all, out DefectData broken));
            Assert.True(broken.Found);
        }

        [Theory]
        [InlineData(false, 0, false)]
        [InlineData(true, 3, false)]
        [InlineData(true, 2, true)]
        public void PsstSegLineDefectFindsMoreConsecutiveMissesThanCheckNumber(bool broken, int checkNumber, bool found)
        {
            // Measured every 20 px from (50, 10) to (50, 190): the gap misses the steps at cols
            // 90, 110 and 130, three in a row, which checkNumber 3 allows and 2 does not. The
            // whole wire misses none, which checkNumber 0 (the default) allows.
            var info = Pseudo();
            info.checkNumber = checkNumber;
            Assert.True(tool.FindPsstSegLineDefect(Wire(broken), info, 50, 10, 50, 190, out DefectData data));
            Assert.Equal(found, data.Found);
        }
    }
}
