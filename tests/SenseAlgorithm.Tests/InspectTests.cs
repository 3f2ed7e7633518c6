using HalconDotNet;
using Sense.Algorithm.Comm;
using Sense.Algorithm.SolidWelding;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace SenseAlgorithm.Tests
{
    /// <summary>
    /// The inspection of a row of patches: SmallInfoMap.ProcSmall, directly and on an MThread
    /// worker. The image holds two chips (40x40 model: a bright die with an orientation mark on a
    /// dark ground); the second has a black spot in its die. The SmallInfoMap constructor reads
    /// the product's Pos folder &lt;id&gt;/Pos1/ relative to the working directory, so each test
    /// works in a temporary directory holding that folder and the model file.
    /// </summary>
    public class InspectTests : IDisposable
    {
        private const int Id = 7;
        private readonly string tmp = Path.Combine(Path.GetTempPath(), "inspect-" + Guid.NewGuid().ToString("N"));
        private readonly string oldCwd = Directory.GetCurrentDirectory();
        private readonly bool oldShowMode = AppCfg.Instance != null && AppCfg.Cfg.showMode;
        private readonly HShapeModel model = new HShapeModel();

        public InspectTests()
        {
            Directory.CreateDirectory(Path.Combine(tmp, Id + "/Pos1"));
            Directory.SetCurrentDirectory(tmp);
            AppCfg.Cfg.showMode = false;
            string path = Id + "/Pos1/model_0.shm";
            Image(40, 40, px => Chip(px, 40, 0, 0)).WriteImage("bmp", 0, path);
            model.ReadShapeModel(path);
        }

        public void Dispose()
        {
            AppCfg.Cfg.showMode = oldShowMode;
            Directory.SetCurrentDirectory(oldCwd);
            Directory.Delete(tmp, true);
        }

        private static HImage Image(int width, int height, Action<byte[]> paint)
        {
            byte[] px = Enumerable.Repeat((byte)40, width * height).ToArray();
            paint(px);
            GCHandle h = GCHandle.Alloc(px, GCHandleType.Pinned);
            try
            {
                HImage img = new HImage();
                img.GenImage1("byte", width, height, h.AddrOfPinnedObject());
                return img;
            }
            finally { h.Free(); }
        }

        /// <summary>The model's 40x40 chip with its top-left corner at (r0, c0): die rows/cols 10..29, mark 12..15 x 12..19.</summary>
        private static void Chip(byte[] px, int width, int r0, int c0)
        {
            for (int r = 10; r < 30; r++)
                for (int c = 10; c < 30; c++)
                    px[(r0 + r) * width + c0 + c] = (byte)(r < 16 && c < 20 && r >= 12 && c >= 12 ? 120 : 200);
        }

        /// <summary>
        /// A product whose Pos1 has one channel and two regions on the die (model coordinates),
        /// each with a threshold check for dark pixels: region 1 reports defect 5 (level 7),
        /// region 2 defect 2 (level 3).
        /// </summary>
        private static ProductInfo Product()
        {
            RegionInfo Spot(int id, int defectID) => new RegionInfo
            {
                id = id,
                enabled = true,
                HeiDianDefect = new ThreDefectInfo { enabled = true, defectID = defectID, thresholddown = 0, thresholdup = 100, area = 4, areaUp = 100000 }
            };
            PositionInfo pos = new PositionInfo
            {
                id = 1, ChannelCount = 1, WaferWidth = 10, WaferHeight = 10, ModelZoomSize = 1,
                RegionModelRows = { 19.5 }, RegionModelCols = { 19.5 }, RegionModelAngles = { 0 },
                LightModelEnables = { true },
                MulRegions = { new List<RegionInfo> { Spot(1, 5), Spot(2, 2) } },
                FineMatchs = { new MatchInfo { angleStart = -5, angleEnd = 10, minScore = 60, overLap = 0.5, greediness = 0.9 } }
            };
            return new ProductInfo
            {
                id = Id,
                Positions = { pos },
                NGClasses = { new DefectClass { ID = 2, NGLevel = 3 }, new DefectClass { ID = 5, NGLevel = 7 } }
            };
        }

        /// <summary>
        /// The row: chips at (10, 8) and (8, 70) of a 120x60 image, a 3x3 black spot at image
        /// (30..32, 92..94) in the second; the rough positions are 1.5 pixels off the true ones
        /// (29.5, 27.5) and (27.5, 89.5). With secondChannel, Pos1 has a channel 2 with the same
        /// model, match and image, its light on and no regions, and secondChannel then edits the
        /// settings.
        /// </summary>
        private SmallInfoMap Row(bool withModels = true, Action<PositionInfo, ParamFile> secondChannel = null)
        {
            ProductInfo product = Product();
            ParamFile paramFile = new ParamFile();
            if (withModels) paramFile.Models[1] = new List<HShapeModel> { model };
            HRegion die = new HRegion();
            die.GenRectangle1(12, 12, 27, 27);
            paramFile.Regions[1] = new List<List<HRegion>> { new List<HRegion> { die, die.Clone() } };
            if (secondChannel != null)
            {
                PositionInfo pos = product.Positions[0];
                pos.ChannelCount = 2;
                pos.LightModelEnables.Add(true);
                pos.FineMatchs.Add(pos.FineMatchs[0]);
                pos.MulRegions.Add(new List<RegionInfo>());
                paramFile.Models[1].Add(model);
                paramFile.Regions[1].Add(new List<HRegion>());
                secondChannel(pos, paramFile);
            }
            SmallInfoMap map = new SmallInfoMap("1", "wafer_1", product, new List<List<DeformInfo>>(), paramFile, InspectPos.Pos1) { RowIndex = 1 };
            map.Imgs.Add(Image(120, 60, px =>
            {
                Chip(px, 120, 10, 8);
                Chip(px, 120, 8, 70);
                for (int r = 30; r < 33; r++)
                    for (int c = 92; c < 95; c++) px[r * 120 + c] = 30;
            }));
            if (secondChannel != null) map.Imgs.Add(map.Imgs[0]);
            map.SmallInfos.Add(new SmallInfo { Row = 31, Column = 26, Score = 0.9 });
            map.SmallInfos.Add(new SmallInfo { Row = 26, Column = 91, Score = 0.9 });
            return map;
        }

        private static void AssertOnlySecondIsNG(SmallInfoMap map)
        {
            Assert.True(map.ProcDone);
            SmallInfo clean = map.SmallInfos[0], ng = map.SmallInfos[1];
            Assert.Empty(clean.DefectIDs);
            Assert.Equal(new[] { 0 }, clean.ChannelResult);
            Assert.Empty(clean.AllDefectLevel);
            Assert.Equal(new[] { 5, 2 }, ng.DefectIDs);
            Assert.Equal(new[] { 1 }, ng.ChannelResult);
            // One entry per level, sorted by level.
            Assert.Equal(new[] { (3, 2), (7, 5) }, ng.AllDefectLevel.Select(l => (l.LevelID, l.DefectID)));
            Assert.Equal("Pos1-0-1x2-1.jpg", ng.FileNames.Single().Split('\\').Last());
        }

        [Fact]
        public void ProcSmallFlagsOnlyTheDefectivePatch()
        {
            SmallInfoMap map = Row();
            map.ProcSmall();
            AssertOnlySecondIsNG(map);
            map.Dispose();
        }

        [Fact]
        public void MThreadRunsTheRowAndReportsItThroughSmallMapDone()
        {
            SmallInfoMap map = Row();
            MThread worker = new MThread { TName = "InspectTests" };
            SmallInfoMap reported = null;
            Thread workerThread = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            worker.SmallMapDone = smalls => { reported = smalls; workerThread = Thread.CurrentThread; done.Set(); };
            Assert.True(worker.Start());
            Assert.False(worker.Start());
            worker.AddSmall(map);
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            worker.Stop();
            Assert.True(workerThread.Join(TimeSpan.FromSeconds(5)));
            Assert.False(worker.IsRuning);
            Assert.Same(map, reported);
            AssertOnlySecondIsNG(map);
            map.Dispose();
        }

        [Fact]
        public void MThreadStoppedInALongJobStartsNoSecondWorkerUntilItHasExited()
        {
            SmallInfoMap map = Row();
            MThread worker = new MThread();
            ManualResetEventSlim busy = new ManualResetEventSlim(), release = new ManualResetEventSlim();
            Thread workerThread = null;
            worker.SmallMapDone = smalls => { workerThread = Thread.CurrentThread; busy.Set(); release.Wait(); };
            worker.Start();
            worker.AddSmall(map);
            Assert.True(busy.Wait(TimeSpan.FromSeconds(30)));
            worker.Stop(20);
            Assert.False(worker.Start());
            release.Set();
            Assert.True(workerThread.Join(TimeSpan.FromSeconds(5)));
            Assert.True(worker.Start());
            worker.Stop();
            map.Dispose();
        }

        [Fact]
        public void ProcSmallWithoutModelsLogsAndLeavesProcDoneFalse()
        {
            SmallInfoMap map = Row(withModels: false);
            TextWriter oldErr = Console.Error;
            StringWriter err = new StringWriter();
            Console.SetError(err);
            try { map.ProcSmall(); }
            finally { Console.SetError(oldErr); }
            Assert.False(map.ProcDone);
            Assert.Contains("小料队列信息错误", err.ToString());
            Assert.All(map.SmallInfos, s => Assert.Empty(s.ChannelResult));
            map.Dispose();
        }

        /// <summary>
        /// Checks whose settings name channel 2: the defects of the clean and the spotted patch.
        /// chip: chip regions on channel 2 only; region 1 asks for chip 1 on channel 1, which has
        /// none, and is placed by the patch; region 2 is placed by its chip on channel 2 (its AI
        /// check on channel 2 has it placed there). offset: region 1's offset check (image
        /// channel 2, model channel 1, no chip match) reports noMatchId 9 on both patches. wire:
        /// region 1's wire check (image channel 2, model channel 1; on a grey image it finds
        /// nothing) leaves the patch's later checks running: the spot in region 2 is reported.
        /// offset2: the same offset check on model channel 2 in single-model mode reads slot 0.
        /// unmarked: multi-model; region 1's offset check is on model channel 2, region 2's spot
        /// check on channel 1 beside an AI check on channel 2: both channels' regions are placed.
        /// contours: show mode with no Pos folder and no contours, and no regions: nothing is found.
        /// </summary>
        [Theory]
        [InlineData("chip", new int[0], new[] { 5, 2 })]
        [InlineData("offset", new[] { 9 }, new[] { 5, 9, 2 })]
        [InlineData("offset2", new[] { 9 }, new[] { 5, 9, 2 })]
        [InlineData("unmarked", new[] { 9 }, new[] { 5, 9, 2 })]
        [InlineData("wire", new int[0], new[] { 5, 2 })]
        [InlineData("contours", new int[0], new int[0])]
        public void ChecksReadTheChannelSlotsOfTheirSettings(string check, int[] clean, int[] ng)
        {
            if (check == "wire") File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "linedefect", "wire.gmc"), Id + "/Pos1/color.gmc");
            SmallInfoMap map = Row(secondChannel: (pos, paramFile) =>
            {
                RegionInfo first = pos.MulRegions[0][0], second = pos.MulRegions[0][1];
                if (check == "chip")
                {
                    pos.mul_model_channel = true;
                    (pos.ModelRows, pos.ModelCols, pos.ModelAngles) = ([19.5, 19.5], [19.5, 19.5], [0, 0]);
                    pos.ChipCount = 1;
                    pos.ChipMatchs = [null, pos.FineMatchs[0]];
                    pos.MulChipRegions = [[], [new ChipRegionInfo { ModelRow = 19.5, ModelCol = 19.5 }]];
                    paramFile.ChipRegions[1] = [[], [new HRegion(0, 0, 39, 39)]];
                    paramFile.ChipModels[1] = [[], [model]];
                    (first.ChipMacth, first.ChipMatchIndex) = (true, 1);
                    (second.ChipMacth, second.ChipMatchIndex, second.HeiDianDefect.modelChannel) = (true, 1, 2);
                    second.AiDefect = new AiDetectInfo { enabled = true, modelChannel = 2 };
                }
                else if (check.StartsWith("offset") || check == "unmarked")
                    first.offsetDefect = new OffsetDetectInfo { enabled = true, imgchannel = 2, modelChannel = check == "offset" ? 1 : 2, noMatchId = 9 };
                else if (check == "wire")
                    first.LinesDefect = new LinesDetectInfo { enabled = true, imgchannel = 2 };
                else
                {
                    Directory.Delete(Id + "/Pos1", true);
                    AppCfg.Cfg.showMode = true;
                    pos.MulRegions[0].Clear();
                    paramFile.Regions[1][0].Clear();
                }
                if (check == "unmarked")
                {
                    pos.mul_model_channel = true;
                    (pos.RegionModelRows, pos.RegionModelCols, pos.RegionModelAngles) = ([19.5, 19.5], [19.5, 19.5], [0, 0]);
                    second.AiDefect = new AiDetectInfo { enabled = true, modelChannel = 2 };
                }
            });
            map.ProcSmall();
            Assert.Equal(clean, map.SmallInfos[0].DefectIDs);
            Assert.Equal(ng, map.SmallInfos[1].DefectIDs);
            map.Dispose();
        }

        [Fact]
        public void ShowModeFillsFlawsAndPlacedRegionsOfTheDefectivePatch()
        {
            AppCfg.Cfg.showMode = true;
            SmallInfoMap map = Row();
            map.ProcSmall();
            SmallInfo clean = map.SmallInfos[0], ng = map.SmallInfos[1];
            Assert.Empty(clean.Flaws);
            Assert.Equal(new[] { 5, 2 }, ng.Flaws.Select(f => f.defectID));
            Assert.All(ng.Flaws, f =>
            {
                Assert.Equal(9, f.hRegion.AreaCenter(out double r, out double c));
                Assert.Equal((31.0, 93.0), (r, c));
            });
            // The die region (model rows/cols 12..27) placed on the second chip's match.
            HRegion placed = ng.RegionTrans[0][1];
            placed.SmallestRectangle1(out int r1, out int c1, out int r2, out int c2);
            Assert.Equal((20, 82, 35, 97), (r1, c1, r2, c2));
            Assert.Equal(256, placed.AreaCenter(out double _, out double _));
            map.Dispose();
        }
    }
}
