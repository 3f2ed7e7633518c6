/*
 * Each test builds files in the platform folder or in product folders beside the program, runs one
 * AppCfg job (ReadCfg online or offline, SaveCfg with commit after InitFileTime, or LoadData),
 * then checks the files the job wrote and the values in the AppCfg.Cfg singleton. The constructor
 * points the working directory and SENSE_PLATFORM_DIR at the test's folders, and Dispose puts both
 * back. Dispose also deletes every path in made, so helpers register each path they use before
 * anything writes it.
 */
using Sense.Algorithm.Comm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace SenseAlgorithm.Tests
{
    /// <summary>
    /// AppCfg's four jobs, as the program calls them. AppCfg reads appconfig.xml relative to the
    /// working directory and the products' &lt;id&gt;/product.xml in the base directory, so each
    /// test works in the test's base directory (working directory set there) and removes what it
    /// made; the platform stand-in's folder is a temporary directory named by SENSE_PLATFORM_DIR.
    /// </summary>
    [Collection("AppCfg")]
    public class AppCfgTests : IDisposable
    {
        private readonly string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// A fresh GUID-named folder for each test instance, so no test reads another's platform
        /// files.
        /// </summary>
        private readonly string platform = Path.Combine(Path.GetTempPath(), "appcfg-platform-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured at field initialisation, before the constructor changes them, so Dispose can
        /// restore the previous working directory and variable.
        /// </summary>
        private readonly string oldCwd = Directory.GetCurrentDirectory();
        private readonly string oldPlatform = Environment.GetEnvironmentVariable("SENSE_PLATFORM_DIR");
        private readonly List<string> made = new List<string>();

        public AppCfgTests()
        {
            Directory.SetCurrentDirectory(baseDir);
            Environment.SetEnvironmentVariable("SENSE_PLATFORM_DIR", platform);
            made.Add(platform);
            // Registered even in tests that never write it, because Dispose checks for existence
            // first and skips it when it is absent.
            made.Add(Path.Combine(baseDir, "appconfig.xml"));
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(oldCwd);
            Environment.SetEnvironmentVariable("SENSE_PLATFORM_DIR", oldPlatform);
            foreach (string path in made)
            {
                // Directories are tested first and deleted recursively; a path that is neither a
                // directory nor a file is skipped.
                if (Directory.Exists(path)) Directory.Delete(path, true);
                else if (File.Exists(path)) File.Delete(path);
            }
        }

        /// <summary>
        /// A product folder &lt;id&gt; beside the program, removed at the end.
        /// </summary>
        private string ProductDir(int id)
        {
            string dir = Path.Combine(baseDir, id.ToString());
            // Only registers the folder for removal; most tests leave ReadCfg or SaveCfg to create
            // it.
            made.Add(dir);
            return dir;
        }

        /// <summary>
        /// Writes a file of the platform folder, creating its folders.
        /// </summary>
        private string Put(string relative, string text)
        {
            string path = Path.Combine(platform, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A platform holding one material whose AiId is id, with the general parameters naming it
        /// the product to inspect and its product.xml blob.
        /// </summary>
        private void Platform(int id, string materialID, ProductInfo product)
        {
            // Key-less general parameters. The C# literal E:\\ writes E:\ to the file, which the
            // online test expects to come back as SaveDisk "E"; ok_save_count 5 is expected as
            // save_ok_count.
            Put("config/AlgorithmGeneralParam.csv", "led_type," + id + "\nsave_disk,E:\\\nok_save_count,5\n");
            // M-other comes first and its AiId is id + 1, so a job that took the first material
            // instead of matching AiId would pick the wrong one.
            Put("materials.csv", "M-other,Other\n" + materialID + ",LED " + id + "\n");
            Put("materials/M-other/params.csv", "AiId," + (id + 1) + "\n");
            Put("materials/" + materialID + "/params.csv", "AiId," + id + "\nIsLightModeEnable1,false\n");
            // Put creates the blobs folder with an empty file, which XmlSerialize then overwrites.
            string blob = Put("materials/" + materialID + "/blobs/product.xml", "");
            APSerializer.XmlSerialize<ProductInfo>(product, blob);
        }

        [Fact]
        public void ReadCfgOfflineLoadsProductFolder()
        {
            // -7 matches no product, and the test expects the current product to fall back to
            // products[0].
            APSerializer.XmlSerialize<AppCfgInfo>(new AppCfgInfo { currrentProductID = -7 }, "appconfig.xml");
            ProductInfo product = new ProductInfo { DistanceX = 7, DistanceY = 8 };
            product.NGClasses.Add(new DefectClass { ID = 3, DefectName = "脏污" });
            RegionInfo region = new RegionInfo();
            // defectID 3 matches NG class ID 3, so the loaded region is expected to carry that
            // class's name.
            region.HeiDianDefect.defectID = 3;
            // The product-level region and DistanceX 7 are expected to end up in one position with
            // id 1, both in memory and in the rewritten product.xml.
            product.MulRegions.Add(new List<RegionInfo> { region });
            string dir = ProductDir(9001);
            Directory.CreateDirectory(dir);
            APSerializer.XmlSerialize<ProductInfo>(product, Path.Combine(dir, "product.xml"));

            Assert.True(AppCfg.Instance.ReadCfg(out string msg, offline: true));

            ProductInfo loaded = AppCfg.Cfg.products.Single(p => p.id == 9001);
            Assert.Same(AppCfg.Cfg.products[0], AppCfg.Cfg.CurrProduct);
            Assert.Equal(AppCfg.Cfg.products[0].id, AppCfg.Cfg.currrentProductID);
            PositionInfo pos1 = Assert.Single(loaded.Positions);
            Assert.Equal(1, pos1.id);
            Assert.Equal(7, pos1.DistanceX);
            RegionInfo r = pos1.MulRegions[0][0];
            Assert.Equal("脏污", r.HeiDianDefect.defectClass);
            Assert.Single(r.HeiDianDefect1.colorPlus);
            ProductInfo written = APSerializer.XmlDeserialize<ProductInfo>(Path.Combine(dir, "product.xml"));
            Assert.Single(written.Positions);
        }

        [Fact]
        public void ReadCfgOnlineLoadsFromPlatform()
        {
            ProductInfo product = new ProductInfo();
            product.Positions.Add(new PositionInfo { id = 1 });
            product.NGClasses.Add(new DefectClass { ID = 1, DefectName = "old", Color = "red", ReportID = 7 });
            // Template T9002 holds items 1 and 5. ID 2 is expected to be dropped and ID 5 added,
            // while ID 1 takes its name and colour from the template but keeps ReportID 7.
            product.NGClasses.Add(new DefectClass { ID = 2, DefectName = "gone" });
            Platform(9002, "M9002", product);
            Put("materials/M9002/ngtemplate.txt", "T9002\n");
            Put("ngtemplates/T9002.csv", "1,脏污,#FF0000\n5,划伤,#00FF00\n");
            Put("config/M9002.csv", "image_channels,3\n");
            // ReadLines splits at the first comma only, so img_size keeps the value "(640,480)",
            // which is expected to give WaferWidth 640 and WaferHeight 480.
            Put("config/M9002/Pos1.csv", "img_size,(640,480)\ndist_two_leds_w,12\n");
            ProductDir(9002);

            Assert.True(AppCfg.Instance.ReadCfg(out string msg));

            Assert.Equal(9002, AppCfg.Cfg.currrentProductID);
            ProductInfo current = AppCfg.Cfg.CurrProduct;
            Assert.Equal("M9002", current.materialID);
            Assert.Equal(5, AppCfg.Cfg.save_ok_count);
            Assert.Equal("E", AppCfg.Cfg.SaveDisk);
            Assert.Equal(new[] { 1, 5 }, current.NGClasses.Select(c => c.ID).ToArray());
            Assert.Equal("脏污", current.NGClasses[0].DefectName);
            Assert.Equal("#FF0000", current.NGClasses[0].Color);
            Assert.Equal(7, current.NGClasses[0].ReportID);
            PositionInfo pos1 = current.GetPos(1);
            Assert.Equal(640, pos1.WaferWidth);
            Assert.Equal(480, pos1.WaferHeight);
            Assert.Equal(12, pos1.DistanceX);
            Assert.Equal(3, pos1.ChannelCount);
            Assert.Equal(3, pos1.MulRegions.Count);
            // IsLightModeEnable1 false in the material's params is expected to switch off only the
            // first of the three light modes.
            Assert.Equal(new[] { false, true, true }, pos1.LightModelEnables.ToArray());
            Assert.True(File.Exists(Path.Combine(baseDir, "9002", "product.xml")));
        }

        [Fact]
        public void SaveCfgCommitPushesChangedFiles()
        {
            ProductInfo product = new ProductInfo();
            product.Positions.Add(new PositionInfo { id = 1 });
            Platform(9003, "M9003", product);
            // This Put also creates config/M9003. AddOrUpdateConfigurationByObjValue answers
            // failure without that folder, and the expected lines after commit come from it.
            string posCsv = Put("config/M9003/Pos1.csv", "img_size,(130,480)\ndist_two_leds_w,10\n");
            string pos = Path.Combine(ProductDir(9003), "Pos1");
            Assert.True(AppCfg.Instance.ReadCfg(out string msg));
            Directory.CreateDirectory(pos);
            File.WriteAllText(Path.Combine(pos, "a.shm"), "one");
            File.WriteAllText(Path.Combine(pos, "b.tif"), "two");
            // Both files are backdated before InitFileTime records their times, and only a.shm is
            // rewritten afterwards. So a.shm alone is expected to reach the blobs, and b.tif is
            // not.
            File.SetLastWriteTime(Path.Combine(pos, "a.shm"), DateTime.Now.AddHours(-1));
            File.SetLastWriteTime(Path.Combine(pos, "b.tif"), DateTime.Now.AddHours(-1));
            AppCfg.Instance.InitFileTime();
            File.WriteAllText(Path.Combine(pos, "a.shm"), "changed");
            AppCfg.Cfg.CurrProduct.GetPos(1).DistanceX = 42;
            AppCfg.Cfg.CurrProduct.GetPos(1).WaferWidth = 640;

            Assert.True(AppCfg.Instance.SaveCfg(commit: true));

            string blobs = Path.Combine(platform, "materials", "M9003", "blobs");
            Assert.Equal("changed", File.ReadAllText(Path.Combine(blobs, "Pos1", "a.shm")));
            Assert.False(File.Exists(Path.Combine(blobs, "Pos1", "b.tif")));
            ProductInfo pushed = APSerializer.XmlDeserialize<ProductInfo>(Path.Combine(blobs, "product.xml"));
            Assert.Equal(42, pushed.GetPos(1).DistanceX);
            Assert.Equal(new[] { "img_size,(640,480)", "dist_two_leds_w,42" }, File.ReadAllLines(posCsv));
            // A fresh ReadCfg from the platform checks that the committed values survive the round
            // trip.
            Assert.True(AppCfg.Instance.ReadCfg(out msg));
            Assert.Equal(42, AppCfg.Cfg.CurrProduct.GetPos(1).DistanceX);
            Assert.Equal(640, AppCfg.Cfg.CurrProduct.GetPos(1).WaferWidth);
        }

        [Fact]
        public void LoadDataPushesConfigFolder()
        {
            Put("materials.csv", "M9004,LED 9004\n");
            Put("materials/M9004/params.csv", "AiId,9004\n");
            // LoadData's fixed folder "D:\Project\config" is, on Linux, a folder of that name in the
            // working directory.
            string config = Path.Combine(baseDir, "D:\\Project\\config");
            // Registered so that Dispose removes the whole folder recursively.
            made.Add(config);
            // The subfolder is named by AiId 9004. Its files are expected directly under blobs,
            // with no key folder.
            Directory.CreateDirectory(Path.Combine(config, "9004"));
            File.WriteAllText(Path.Combine(config, "9004", "m.shm"), "model");
            File.WriteAllText(Path.Combine(config, "9004", "r.tif"), "region");

            AppCfg.LoadData();

            string blobs = Path.Combine(platform, "materials", "M9004", "blobs");
            Assert.Equal("model", File.ReadAllText(Path.Combine(blobs, "m.shm")));
            Assert.Equal("region", File.ReadAllText(Path.Combine(blobs, "r.tif")));
        }

        [Fact]
        public void ReadCfgWithoutPlatformTimesOut()
        {
            // No Put runs here, so the platform folder never exists and every query answers
            // IsSuccess false.
            Assert.False(AppCfg.Instance.ReadCfg(out string msg));
            Assert.Contains("任务超时", msg);
        }
    }
}
