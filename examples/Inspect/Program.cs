using HalconDotNet;
using Sense.Algorithm.Comm;
using Sense.Algorithm.SolidWelding;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

// The host program's part of an inspection, with the library's own classes: settings from the
// sample product folder beside this program, the Pos1 model and regions into a ParamFile, the
// patches of the sample image (found by a rough match) as one SmallInfoMap row, processed on an
// MThread worker, and each patch's result printed from SmallMapDone.
namespace Inspect
{
    public static class Program
    {
        public static int Main()
        {
            // appconfig.xml and the Pos folders are read relative to the working directory.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            if (!AppCfg.Instance.ReadCfg(out string msg, offline: true) || AppCfg.Cfg.CurrProduct == null)
            {
                Console.WriteLine("settings not read: " + msg);
                return 1;
            }
            ProductInfo product = AppCfg.Cfg.CurrProduct;
            PositionInfo pos = product.GetPos((int)InspectPos.Pos1);

            // The position's models (one per channel) and regions (per channel, per region).
            string dir = product.id + "/Pos1/";
            ParamFile paramFile = new ParamFile();
            List<HShapeModel> models = new List<HShapeModel>();
            List<List<HRegion>> regions = new List<List<HRegion>>();
            for (int k = 0; k < pos.ChannelCount; k++)
            {
                HShapeModel model = new HShapeModel();
                model.ReadShapeModel(dir + "model_" + k + ".shm");
                models.Add(model);
                regions.Add(new List<HRegion>());
                for (int j = 0; j < pos.MulRegions[k].Count; j++)
                {
                    HRegion region = new HRegion();
                    region.ReadRegion(dir + "region_" + k + "_" + j + ".tif");
                    regions[k].Add(region);
                }
            }
            paramFile.Models[(int)InspectPos.Pos1] = models;
            paramFile.Regions[(int)InspectPos.Pos1] = regions;

            // The rough match: every chip of the image, left to right, is one patch of the row.
            HImage image = new HImage("sample.bmp");
            image.FindShapeModel(models[0], -0.1, 0.2, 0.6, 0, 0.5, "none", 0, 0.9, out HTuple rows, out HTuple cols, out HTuple angles, out HTuple scores);
            SmallInfoMap row = new SmallInfoMap("1", "sample_1", product, new List<List<DeformInfo>>(), paramFile, InspectPos.Pos1) { RowIndex = 1 };
            row.Imgs.Add(image);
            foreach (int i in Enumerable.Range(0, rows.Length).OrderBy(i => cols[i].D))
            {
                row.SmallInfos.Add(new SmallInfo { Row = rows[i].D, Column = cols[i].D, Angle = angles[i].D, Score = scores[i].D, X = row.SmallInfos.Count + 1 });
            }

            MThread worker = new MThread { TName = "Inspect" };
            ManualResetEventSlim done = new ManualResetEventSlim();
            worker.SmallMapDone = smalls =>
            {
                Console.WriteLine("row " + smalls.RowIndex + ": " + smalls.SmallInfos.Count + " patches, processed: " + smalls.ProcDone);
                foreach (SmallInfo small in smalls.SmallInfos)
                {
                    Console.WriteLine("patch " + small.X + " at (" + small.Row.ToString("f1") + ", " + small.Column.ToString("f1") + "): "
                        + (small.DefectIDs.Count > 0 ? "NG" : "OK")
                        + ", defect IDs [" + string.Join(", ", small.DefectIDs) + "]"
                        + ", channel results [" + string.Join(", ", small.ChannelResult) + "]"
                        + ", NG levels [" + string.Join(", ", small.AllDefectLevel.Select(l => l.LevelID + " (" + product.GetNGClassName(l.DefectID) + ")")) + "]");
                }
                done.Set();
            };
            worker.Start();
            worker.AddSmall(row);
            bool finished = done.Wait(TimeSpan.FromSeconds(30));
            worker.Stop();
            row.Dispose();
            return finished ? 0 : 1;
        }
    }
}
