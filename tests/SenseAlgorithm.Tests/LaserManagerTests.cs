/*
 * Tests LaserManager's transformer set-up, dot-grid calibration and reference-point conversion on
 * images drawn here with softened edges, so sub-pixel centres are known exactly. Every test shares
 * process-wide state (LaserManager.Instance, AppCfg.Cfg, BLL.IsHost), so the constructor saves the
 * values it changes and Dispose puts them back. Dispose also deletes the product folder, the temp
 * machine folder and the material's config folder. The helpers write the HALCON tuples, model
 * files and CSV files that the manager reads from the product's Pos3 folder or from the machine
 * path. Real gives a known pixel-to-real map, so each converted value can be checked against it.
 */
using HalconDotNet;
using Newtonsoft.Json.Linq;
using Sense.Algorithm.Comm;
using Sense.Algorithm.PCB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace SenseAlgorithm.Tests
{
    /// <summary>
    /// LaserManager's six calls on drawn dot and mark images, with the model, tuple, region and CSV
    /// files written into a product folder under the base directory.
    /// </summary>
    public class LaserManagerTests : IDisposable
    {
        /// <summary>
        /// Names the product folder under BaseDir and is the id of the ProductInfo entries the
        /// tests add; Dispose removes both.
        /// </summary>
        private const int ProductID = 98761;
        private const string Material = "LaserTestMaterial";
        /// <summary>
        /// The product and AlgorithmConfig folders sit under the test's base directory rather than
        /// a temp folder, which is why Dispose has to delete them.
        /// </summary>
        private static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string pos3 = Path.Combine(BaseDir, $"{ProductID}", "Pos3");
        /// <summary>
        /// A new GUID per test instance gives each test its own machine folder. It is only created
        /// by the tests that write the CSP calibration CSV.
        /// </summary>
        private readonly string machinePath = Path.Combine(Path.GetTempPath(), "laser-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured when the instance is built and restored in Dispose, because the constructor and
        /// the host theory both overwrite BLL.IsHost.
        /// </summary>
        private readonly bool oldHost = BLL.IsHost;
        private readonly LaserCaliInfo oldCali;
        private readonly string oldMachinePath;
        /// <summary>
        /// Recorded before any test writes under AlgorithmConfig, so Dispose removes that folder
        /// only when this test created it and left it empty.
        /// </summary>
        private readonly bool hadAlgorithmConfig = Directory.Exists(Path.Combine(BaseDir, "AlgorithmConfig"));

        public LaserManagerTests()
        {
            // Creates the AppCfg singleton before its Cfg is read on the next lines.
            _ = AppCfg.Instance;
            oldCali = AppCfg.Cfg.LaserCali;
            oldMachinePath = AppCfg.Cfg.MachinePath;
            // Non-host is the default here, so the transformer tuples are read from the product's
            // Pos3 folder. The host theory switches this back to true.
            BLL.IsHost = false;
            // Every test needs this folder, and Dispose deletes the product folder without
            // checking that it exists.
            Directory.CreateDirectory(pos3);
        }

        public void Dispose()
        {
            BLL.IsHost = oldHost;
            AppCfg.Cfg.LaserCali = oldCali;
            AppCfg.Cfg.MachinePath = oldMachinePath;
            // Removes the entries added by WriteLaserFiles and the CSP test; when a test added
            // none, RemoveAll simply removes nothing.
            AppCfg.Cfg.products.RemoveAll(p => p.id == ProductID);
            Directory.Delete(Path.Combine(BaseDir, $"{ProductID}"), true);
            if (Directory.Exists(machinePath)) Directory.Delete(machinePath, true);
            string cfgDir = Path.Combine(BaseDir, "AlgorithmConfig");
            if (Directory.Exists(Path.Combine(cfgDir, Material))) Directory.Delete(Path.Combine(cfgDir, Material), true);
            // The folder is left in place if it existed before or still holds another material's
            // files.
            if (!hadAlgorithmConfig && Directory.Exists(cfgDir) && !Directory.EnumerateFileSystemEntries(cfgDir).Any()) Directory.Delete(cfgDir);
        }

        private static HImage Gray(int width, int height, Func<int, int, int> pixel)
        {
            // Row-major buffer: pixel (r, c) is at index r * width + c.
            var px = new byte[width * height];
            for (int r = 0; r < height; r++)
                for (int c = 0; c < width; c++) px[r * width + c] = (byte)pixel(r, c);
            var img = new HImage();
            // Pinned so the garbage collector cannot move the array while GenImage1 reads it; the
            // finally frees the handle even if the call throws.
            var h = GCHandle.Alloc(px, GCHandleType.Pinned);
            try { img.GenImage1("byte", width, height, h.AddrOfPinnedObject()); }
            finally { h.Free(); }
            return img;
        }

        /// <summary>Bright shapes (shape(dr, dc) around each centre) on a dark ground; a pixel's grey value is the share of its 4x4 samples inside a shape, so turned edges stay true.</summary>
        private static HImage Draw(int width, int height, IEnumerable<(double R, double C, Func<double, double, bool> Shape)> items)
        {
            // Materialised once, so the per-pixel lambda does not enumerate the caller's sequence
            // again for each of the 16 samples.
            var list = items.ToList();
            // Sample k sits at row offset -0.375 + (k / 4) * 0.25 and column offset -0.375 + (k %
            // 4) * 0.25 from the pixel centre. Integer division then maps the count n to 20 + 180
            // * n / 16: 0 samples give 20, 16 give 200, and 8 give 110.
            return Gray(width, height, (r, c) => 20 + 180 * Enumerable.Range(0, 16).Count(k => list.Any(s => s.Shape(r - 0.375 + k / 4 * 0.25 - s.R, c - 0.375 + k % 4 * 0.25 - s.C))) / 16);
        }

        /// <summary>
        /// Dot is a disc of radius 9 (81 = 9 * 9). Plus has 3 px wide arms reaching 5 px out, and
        /// Square is 9 x 9 px.
        /// </summary>
        private static readonly Func<double, double, bool> Dot = (dr, dc) => dr * dr + dc * dc <= 81;
        private static readonly Func<double, double, bool> Plus = (dr, dc) => (Math.Abs(dr) <= 1 && Math.Abs(dc) <= 5) || (Math.Abs(dc) <= 1 && Math.Abs(dr) <= 5);
        private static readonly Func<double, double, bool> Square = (dr, dc) => Math.Abs(dr) <= 4 && Math.Abs(dc) <= 4;
        /// <summary>
        /// Ell is an L made of a left bar and a bottom bar. Unlike the other shapes it looks
        /// different at every turn, so a match of it fixes a single angle.
        /// </summary>
        private static readonly Func<double, double, bool> Ell = (dr, dc) => (dr >= -8 && dr <= 8 && dc >= -8 && dc <= -4) || (dr >= 4 && dr <= 8 && dc >= -8 && dc <= 8);

        /// <summary>A model file: the shape drawn on an odd-sized patch, centred on its reference point.</summary>
        private static void WriteModel(string path, Func<double, double, bool> shape, int size)
            => Draw(size, size, [(size / 2, size / 2, shape)]).WriteImage("bmp", 0, path);

        private static void WriteTuple(string path, IEnumerable<double> values)
        {
            var t = new HTuple();
            int i = 0;
            // Assigning past the end of an HTuple appends, so i walks the values in order.
            foreach (double v in values) t[i++] = v;
            t.WriteTuple(path);
        }

        /// <summary>The four calibration tuples of a 3x3 grid, pitch 60 px, mapped by Real.</summary>
        private static void WriteTransformerTuples(string dir)
        {
            // Nine pixel points, row by row: (30, 30), (30, 90), (30, 150), (90, 30) and so on.
            var pix = (from r in new[] { 30.0, 90, 150 } from c in new[] { 30.0, 90, 150 } select (r, c)).ToList();
            WriteTuple(Path.Combine(dir, "RowPixel.tup"), pix.Select(p => p.r));
            WriteTuple(Path.Combine(dir, "ColumnPixel.tup"), pix.Select(p => p.c));
            // Example: the point (30, 150) maps to row 0.1 * 30 - 2 + 2e-7 * 3600 * 60 = 1.0432
            // and column 15 + 1 + 0.0005 * 8100 = 20.05.
            WriteTuple(Path.Combine(dir, "RowReal.tup"), pix.Select(p => Real(p.r, p.c).Row));
            WriteTuple(Path.Combine(dir, "ColumnReal.tup"), pix.Select(p => Real(p.r, p.c).Col));
        }

        private double[] ReadTuple(string name)
        {
            // Always reads from the product's Pos3 folder, never from the host's material folder.
            var t = HTuple.ReadTuple(Path.Combine(pos3, name));
            return Enumerable.Range(0, t.Length).Select(i => t[i].D).ToArray();
        }

        /// <summary>A mildly bent map; its row term in row^2 * col is more than a quadratic fit can follow.</summary>
        private static (double Row, double Col) Real(double r, double c) => (0.1 * r - 2 + 2e-7 * (r - 90) * (r - 90) * (c - 90), 0.1 * c + 1 + 0.0005 * (c - 60) * (c - 60));

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void InitializeTransformer_ReadsThePos3TuplesOfTheProductOrOnTheHostOfTheMaterial(bool isHost)
        {
            // The flag selects the folder InitializeTransformer reads. Tuples are written only to
            // the expected folder, so reading the other one fails the test.
            BLL.IsHost = isHost;
            string dir = isHost ? Path.Combine(BaseDir, "AlgorithmConfig", Material, "Pos3") : pos3;
            Directory.CreateDirectory(dir);
            WriteTransformerTuples(dir);

            Assert.True(LaserManager.Instance.InitializeTransformer(ProductID, Material));

            var t = LaserManager.Instance.CoordinateTransformer;
            // Each calibration point maps to its real position; between them the map is followed.
            var (row, col) = t.Transform(30, 150);
            Assert.Equal(Real(30, 150).Row, row, 9);
            Assert.Equal(Real(30, 150).Col, col, 9);
            (row, col) = t.Transform(60, 75);
            Assert.Equal(Real(60, 75).Row, row, 0.005);
            Assert.Equal(Real(60, 75).Col, col, 0.005);
        }

        [Fact]
        public void InitializeTransformerCSP_ReadsTheCsvUnderMachinePath()
        {
            Directory.CreateDirectory(Path.Combine(machinePath, "Configurations"));
            // Each line is pixel row, pixel column, real row, real column. The four corners give
            // real row = 0.1 * row + 0.5 and real column = 0.1 * column - 5.
            File.WriteAllLines(Path.Combine(machinePath, "Configurations", "CSP_LaserCalibrationPoints.csv"),
                ["10,20,1.5,-3", "10,80,1.5,3", "70,20,7.5,-3", "70,80,7.5,3"]);
            // InitializeTransformerCSP takes no path, so the CSV location comes from
            // AppCfg.Cfg.MachinePath.
            AppCfg.Cfg.MachinePath = machinePath;

            Assert.True(LaserManager.Instance.InitializeTransformerCSP());

            var (row, col) = LaserManager.Instance.CoordinateTransformer.Transform(70, 20);
            Assert.Equal(7.5, row, 6);
            Assert.Equal(-3, col, 6);
            (row, col) = LaserManager.Instance.CoordinateTransformer.Transform(40, 65);
            Assert.Equal(4.5, row, 6);
            Assert.Equal(1.5, col, 6);
        }

        [Fact]
        public void Calibration_SortsTheDotsWritesTheTuplesAndInitializeTransformerReadsThemBack()
        {
            // 5 x 4 dots on a 30 px pitch from (30, 30); the dot of row 2, column 3 is missing.
            AppCfg.Cfg.LaserCali = new LaserCaliInfo { PointNumX = 5, PointNumY = 4 };
            // Row-major cell list, the order the manager is expected to return the points in.
            var cells = (from y in Enumerable.Range(0, 4) from x in Enumerable.Range(0, 5) select (y, x)).ToList();
            // Dot centres span rows 30..120 and columns 30..150 of a 180 x 150 image; the cell (2,
            // 3) at (90, 120) is left out.
            var image = Draw(180, 150, cells.Where(p => p != (2, 3)).Select(p => (30.0 + 30 * p.y, 30.0 + 30 * p.x, Dot)));
            image.WriteImage("bmp", 0, Path.Combine(pos3, "ImageRotated.bmp"));

            Assert.True(LaserManager.Instance.Calibration(image, ProductID, null, out var points));

            // Row by row from the top, left to right; the missing dot is filled in at its grid place.
            Assert.Equal(20, points.Count);
            for (int i = 0; i < 20; i++)
            {
                var (y, x) = cells[i];
                Assert.Equal(30 + 30 * y, points[i].PixelRow, 0.3);
                Assert.Equal(30 + 30 * x, points[i].PixelCol, 0.3);
                // Example: point 7 is row 1, column 2, so its real place is (43.5, -87.5).
                Assert.Equal(44.5 - y, points[i].RealRow);
                Assert.Equal(x - 89.5, points[i].RealCol);
            }
            // The four tuples are compared with the returned points exactly and in the same order.
            Assert.Equal(points.Select(p => p.PixelRow), ReadTuple("RowPixel.tup"));
            Assert.Equal(points.Select(p => p.PixelCol), ReadTuple("ColumnPixel.tup"));
            Assert.Equal(points.Select(p => p.RealRow), ReadTuple("RowReal.tup"));
            Assert.Equal(points.Select(p => p.RealCol), ReadTuple("ColumnReal.tup"));
            // (column, row) pixel -> (column, row) real: col / 30 - 90.5 and 45.5 - row / 30.
            double[] mat = ReadTuple("laser_calibration.tup");
            double[] expected = [1 / 30.0, 0, -90.5, 0, -1 / 30.0, 45.5];
            // Check for the first dot: column 30 gives 30 / 30 - 90.5 = -89.5 and row 30 gives
            // 45.5 - 30 / 30 = 44.5.
            for (int i = 0; i < 6; i++) Assert.Equal(expected[i], mat[i], 0.01);

            Assert.True(LaserManager.Instance.InitializeTransformer(ProductID, null));
            // Midway between dots: row 75 gives 45.5 - 75 / 30 = 43 and column 105 gives 105 / 30
            // - 90.5 = -87.
            var (row, col) = LaserManager.Instance.CoordinateTransformer.Transform(75, 105);
            Assert.Equal(43, row, 0.02);
            Assert.Equal(-87, col, 0.02);
        }

        [Fact]
        public void CalibrationCSP_SortsTheDotsInsideTheRectangleWithRowsCountedFromTheBottomLeft()
        {
            // 4 x 3 dots from (40, 40) inside the rectangle, the one of row 1, column 2 missing, and
            // one dot outside the rectangle.
            var cali = new LaserCaliInfo { PointNumX = 4, PointNumY = 3, PointLeftBottomX = 2, PointLeftBottomY = 5 };
            // The same object is set globally and passed to CalibrationCSP.
            AppCfg.Cfg.LaserCali = cali;
            var cells = (from y in Enumerable.Range(0, 3) from x in Enumerable.Range(0, 4) select (y, x)).ToList();
            // The extra dot at (40, 200) lies right of the rectangle's last column (150) and must
            // be ignored.
            var dots = cells.Where(p => p != (1, 2)).Select(p => (40.0 + 30 * p.y, 40.0 + 30 * p.x, Dot)).Append((40.0, 200.0, Dot));
            var image = Draw(240, 140, dots);

            // The region spans rows 15..115 and columns 15..150. The numbers 4, 3 and 30 match the
            // drawn grid's counts and pitch.
            Assert.True(LaserManager.Instance.CalibrationCSP(image, new HRegion(15.0, 15.0, 115.0, 150.0), 4, 3, 30, cali, out var points));

            Assert.Equal(12, points.Count);
            for (int i = 0; i < 12; i++)
            {
                var (y, x) = cells[i];
                Assert.Equal(40 + 30 * y, points[i].PixelRow, 0.3);
                Assert.Equal(40 + 30 * x, points[i].PixelCol, 0.3);
                // Real rows count up from the bottom: y = 2 gives 5 (PointLeftBottomY) and y = 0
                // gives 7. Real columns start at PointLeftBottomX = 2.
                Assert.Equal(3 - (y + 1) + 5, points[i].RealRow);
                Assert.Equal(x + 2, points[i].RealCol);
            }
            // The constructor created Pos3 empty, so this asserts that CalibrationCSP wrote
            // nothing there.
            Assert.Empty(Directory.GetFiles(pos3));
        }

        private const double Turn = 0.1;

        /// <summary>The live place of a template point: turned by Turn rad (counter-clockwise) about the anchor (40, 50), then moved by (4, 6).</summary>
        private static (double R, double C) Live(double r, double c)
            => (44 + (r - 40) * Math.Cos(Turn) - (c - 50) * Math.Sin(Turn), 56 + (r - 40) * Math.Sin(Turn) + (c - 50) * Math.Cos(Turn));

        /// <summary>
        /// Turns the sampling offset back by turn into the shape's own frame, so the drawn shape
        /// appears turned by +turn, the same sense as Live.
        /// </summary>
        private static Func<double, double, bool> Turned(Func<double, double, bool> shape, double turn = Turn)
            => (dr, dc) => shape(dr * Math.Cos(turn) + dc * Math.Sin(turn), dc * Math.Cos(turn) - dr * Math.Sin(turn));

        /// <summary>Where the live image holds the reference mark (ly, lx): (0, 1) sits 3 rows down and 2 columns left of its place.</summary>
        private static (double R, double C) Mark(int ly, int lx)
        {
            // Example: mark (0, 0) at template (90, 60) lands near (92.75, 70.94).
            var (r, c) = Live(90 + 30 * ly, 60 + 30 * lx);
            // The shift makes the refined match differ from the transformed place, so the test can
            // tell MatchRow from TransRow.
            return (ly, lx) == (0, 1) ? (r + 3, c - 2) : (r, c);
        }

        /// <summary>
        /// Writes the files GetCalibrationData reads and returns the live image: the anchor L at
        /// (40, 50) in the template, reference marks at (90 + 30 ly, 60 + 30 lx), ly 0..1, lx 0..2;
        /// the live image is the template turned and moved (Live), with the marks at Mark and the
        /// mark (1, 2) missing.
        /// </summary>
        private HImage WriteLaserFiles()
        {
            // The test expects OffsetY to be added to physical rows and OffsetX to physical
            // columns.
            AppCfg.Cfg.products.Add(new ProductInfo { id = ProductID, LaserConfig = new LaserConfigInfo { OffsetX = 100, OffsetY = 200 } });
            WriteTransformerTuples(pos3);
            // An identity 2 x 3 matrix, so Real and the offsets alone decide the physical values.
            WriteTuple(Path.Combine(pos3, "laser_calibration.tup"), [1, 0, 0, 0, 1, 0]);
            WriteModel(Path.Combine(pos3, "laser_mark.shm"), Ell, 21);
            // The anchor's column, row and angle.
            File.WriteAllText(Path.Combine(pos3, "Template_Info.csv"), "50,40,0");
            // Fifty text lines, one per row 20..69, each holding "row 20 75".
            File.WriteAllLines(Path.Combine(pos3, "laser_3.tif"), Enumerable.Range(20, 50).Select(r => $"{r} 20 75"));
            WriteModel(Path.Combine(pos3, "laser_2.shm"), Plus, 15);
            File.WriteAllLines(Path.Combine(pos3, "Reference_Info_Test.csv"),
                new[] { "reference points" }.Concat(
                    from ly in Enumerable.Range(0, 2) from lx in Enumerable.Range(0, 3) select $"A,{ly},{lx},{90 + 30 * ly},{60 + 30 * lx}"));
            // The anchor is drawn at Live(40, 50) = (44, 56), turned like the marks.
            var marks = new List<(double, double, Func<double, double, bool>)> { (44, 56, Turned(Ell)) };
            foreach (var (ly, lx) in new[] { (0, 0), (0, 1), (0, 2), (1, 0), (1, 1) }) marks.Add((Mark(ly, lx).R, Mark(ly, lx).C, Turned(Plus)));
            return Draw(160, 150, marks);
        }

        [Fact]
        public void GetCalibrationData_MovesTheReferencePointsByTheAnchorRefinesThemAndConvertsThem()
        {
            var image = WriteLaserFiles();
            Assert.True(LaserManager.Instance.InitializeTransformer(ProductID, null));

            // The title string is passed through into the JSON's "title".
            string json = LaserManager.Instance.GetCalibrationData(image, ProductID, null, "board-7", out var points);

            var result = JObject.Parse(json);
            Assert.Equal("board-7", (string)result["title"]);
            var list = (JArray)result["result_list"];
            Assert.Equal(6, points.Count);
            Assert.Equal(6, list.Count);
            for (int i = 0; i < 6; i++)
            {
                // Row-major labels; i = 5 is mark (1, 2), the one not drawn.
                int ly = i / 3, lx = i % 3;
                bool found = i != 5;
                var (tr, tc) = Live(90 + 30 * ly, 60 + 30 * lx);
                // The missing mark is expected at its transformed place, and its physical values
                // are computed from there.
                var (row, col) = found ? Mark(ly, lx) : (tr, tc);
                var p = points[i];
                Assert.Equal((ly, lx, found), (p.LabelY, p.LabelX, p.IsFound));
                Assert.Equal(tr, p.TransRow, 0.3);
                Assert.Equal(tc, p.TransColumn, 0.3);
                if (found)
                {
                    Assert.Equal(row, p.MatchRow, 0.3);
                    Assert.Equal(col, p.MatchColumn, 0.3);
                }
                var (realRow, realCol) = Real(row, col);
                Assert.Equal(realRow + 200, p.PhysicRow, 0.05);
                Assert.Equal(realCol + 100, p.PhysicColumn, 0.05);
                var entry = list[i].Select(v => (string)v).ToArray();
                // Each JSON entry holds physical column, physical row, then 1-based label x and
                // label y, all as strings.
                Assert.Equal(new[] { p.PhysicColumn.ToString(), p.PhysicRow.ToString(), (lx + 1).ToString(), (ly + 1).ToString() }, entry);
            }
        }

        [Theory]
        [InlineData("laser_calibration.tup")]
        [InlineData("laser_mark.shm")]
        [InlineData("Template_Info.csv")]
        [InlineData("laser_3.tif")]
        [InlineData("laser_2.shm")]
        [InlineData(null)]
        public void GetCalibrationData_GivesAnEmptyStringWithoutAFileOrWithoutTheAnchor(string? missing)
        {
            var image = WriteLaserFiles();
            Assert.True(LaserManager.Instance.InitializeTransformer(ProductID, null));
            if (missing != null) File.Delete(Path.Combine(pos3, missing));
            else image = Gray(160, 150, (r, c) => 20);

            Assert.Equal(string.Empty, LaserManager.Instance.GetCalibrationData(image, ProductID, null, "t", out var points));
            Assert.Empty(points);
        }

        [Fact]
        public void InitializeTransformer_WithoutAFileGivesFalseAndKeepsThePreviousTransformer()
        {
            WriteTransformerTuples(pos3);
            Assert.True(LaserManager.Instance.InitializeTransformer(ProductID, null));
            var previous = LaserManager.Instance.CoordinateTransformer;
            File.Delete(Path.Combine(pos3, "RowReal.tup"));
            // This test never creates machinePath, so the CSP file is absent and
            // InitializeTransformerCSP must fail too.
            AppCfg.Cfg.MachinePath = machinePath;

            Assert.False(LaserManager.Instance.InitializeTransformer(ProductID, null));
            Assert.False(LaserManager.Instance.InitializeTransformerCSP());

            // Reference equality: neither failed call may replace the transformer object.
            Assert.Same(previous, LaserManager.Instance.CoordinateTransformer);
        }

        [Fact]
        public void GetCalibrationDataCSP_MatchesEveryTemplateAndLabelsThePointsByLaserArea()
        {
            // Two areas of 2 x 2 chips side by side: squares in area 0 at columns 40, 70, pluses in
            // area 1 at columns 130, 160, rows 40 and 70, all turned by 25 degrees within the search
            // range -30..30; the chip (70, 160) is missing and a square below the search rectangle
            // is left out.
            var config = new LaserConfigInfo
            {
                Row1 = 15, Col1 = 15, Row2 = 100, Col2 = 190, DistanceX = 30, DistanceY = 30, OffsetX = 100, OffsetY = 200,
                ChipMatch = new MatchInfo { angleStart = -30, angleEnd = 30, minScore = 90, overLap = 0.5, greediness = 0.9 },
                LaserAreas = [new LaserAreaInfo { ChipNumX = 2, ChipNumY = 2 }, new LaserAreaInfo { ChipNumX = 2, ChipNumY = 2, AreaIndexX = 1 }],
            };
            // Both areas use this config. The search rectangle spans rows 15..100 and columns
            // 15..190.
            AppCfg.Cfg.products.Add(new ProductInfo { id = ProductID, LaserConfig = config });
            WriteModel(Path.Combine(pos3, "Template_Square.shm"), Square, 15);
            WriteModel(Path.Combine(pos3, "Template_Plus.shm"), Plus, 15);
            WriteModel(Path.Combine(pos3, "laser_2.shm"), Plus, 15);
            // The square at (130, 40) lies below Row2 = 100; chip (70, 160) is not drawn.
            var chips = new List<(double, double, Func<double, double, bool>)> { (40, 40, Square), (40, 70, Square), (70, 40, Square), (70, 70, Square), (40, 130, Plus), (40, 160, Plus), (70, 130, Plus), (130, 40, Square) };
            var image = Draw(210, 150, chips.Select(ch => (ch.Item1, ch.Item2, Turned(ch.Item3, 25 * Math.PI / 180))));
            Directory.CreateDirectory(Path.Combine(machinePath, "Configurations"));
            File.WriteAllLines(Path.Combine(machinePath, "Configurations", "CSP_LaserCalibrationPoints.csv"),
                ["0,0,0,0", "0,200,0,20", "100,0,10,0", "100,200,10,20"]);
            AppCfg.Cfg.MachinePath = machinePath;
            // GetCalibrationDataCSP converts through this transformer, so it must be initialised
            // first.
            Assert.True(LaserManager.Instance.InitializeTransformerCSP());

            string json = LaserManager.Instance.GetCalibrationDataCSP(image, ProductID, null, "csp", out var points);

            // Row by row, left to right: (label x, label y, row, column, found).
            var expected = new[] { (0, 0, 40.0, 40.0, true), (1, 0, 40, 70, true), (2, 0, 40, 130, true), (3, 0, 40, 160, true),
                (0, 1, 70, 40, true), (1, 1, 70, 70, true), (2, 1, 70, 130, true), (3, 1, 70, 160, false) };
            Assert.Equal(expected.Length, points.Count);
            var list = (JArray)JObject.Parse(json)["result_list"];
            for (int i = 0; i < expected.Length; i++)
            {
                var (lx, ly, row, col, found) = expected[i];
                var p = points[i];
                Assert.Equal((lx, ly, found), (p.LabelX, p.LabelY, p.IsFound));
                Assert.Equal(row, p.PixelRow, 0.3);
                Assert.Equal(col, p.PixelColumn, 0.3);
                // The CSV map is exactly linear, so the physical values are checked to 1e-6.
                Assert.Equal(p.PixelRow / 10 + 200, p.PhysicRow, 1e-6);
                Assert.Equal(p.PixelColumn / 10 + 100, p.PhysicColumn, 1e-6);
                Assert.Equal(new[] { p.PhysicColumn.ToString(), p.PhysicRow.ToString(), (lx + 1).ToString(), (ly + 1).ToString() }, list[i].Select(v => (string)v));
            }
        }
    }
}
