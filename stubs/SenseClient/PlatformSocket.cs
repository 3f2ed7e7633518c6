// Stand-in for the platform's client SDK and its server: the maker's SDK cannot be had, so this
// small replacement keeps the platform's data in a folder on this machine: the folder named by
// the environment variable SENSE_PLATFORM_DIR, else platform/ under the program's base directory.
//   config/<objValue>.csv (key "") and config/<objValue>/<key>.csv   lines ParamName,ParamValue
//     (AddOrUpdateConfigurationByObjValue writes config/<objValue>/<key>.csv)
//   materials.csv                                                    lines MaterialId,MaterialName
//   materials/<MaterialId>/params.csv                                lines ParamName,ParamValue
//   materials/<MaterialId>/blobs/[<key>/]<name>                      blob files
//   materials/<MaterialId>/ngtemplate.txt                            the TemplateId
//   ngtemplates/<TemplateId>.csv                                     lines ItemNo,ItemName,ItemDisplayColor
// A missing folder or file answers IsSuccess false with an ErrorMsg and an empty Datas.
using Google.Protobuf;
using Sense.Client.Proto;
using System;
using System.Collections.Generic;
using System.IO;

namespace Sense.Socket.AOIClient
{
    public class PlatformSocketClient
    {
        private static readonly PlatformSocketClient instance = new PlatformSocketClient();

        private string appName = "";

        private string runningName = "";

        public static PlatformSocketClient Instance => instance;

        public void Init(string appName)
        {
            this.appName = appName;
        }

        /// <summary>
        /// The server is a folder, so there is no connection to run: this records the client name.
        /// </summary>
        public void Start()
        {
            runningName = appName;
        }
    }

    public static class PlatformSocketHandler
    {
        /// <summary>
        /// Reply timeout of the platform messages, in milliseconds.
        /// </summary>
        public static int milliseconds = 15000;

        private static string Root
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("SENSE_PLATFORM_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "platform");
                }
                return dir;
            }
        }

        /// <summary>
        /// Checks the platform folder and the file, and answers the failure when one is missing.
        /// </summary>
        private static bool Find<T>(string relative, Response<T> resp, out string path)
        {
            path = Path.Combine(Root, relative);
            if (!Directory.Exists(Root))
            {
                resp.ErrorMsg = "platform folder not found: " + Root;
                return false;
            }
            if (!File.Exists(path))
            {
                resp.ErrorMsg = "not found on the platform: " + relative;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the non-empty lines of a file, each split at its first commas into count fields.
        /// </summary>
        private static List<string[]> ReadLines(string path, int count)
        {
            List<string[]> lines = new List<string[]>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                string[] fields = line.Split(',', count);
                if (fields.Length < count)
                {
                    Array.Resize(ref fields, count);
                    for (int i = 0; i < count; i++) fields[i] ??= "";
                }
                lines.Add(fields);
            }
            return lines;
        }

        private static Response<ConfigurationBuf> ReadParams(string relative)
        {
            Response<ConfigurationBuf> resp = new Response<ConfigurationBuf>();
            if (Find(relative, resp, out string path))
            {
                foreach (string[] f in ReadLines(path, 2))
                {
                    resp.Datas.Add(new ConfigurationBuf { ParamName = f[0].Trim(), ParamValue = f[1].Trim() });
                }
                resp.IsSuccess = true;
            }
            return resp;
        }

        public static Response<ConfigurationBuf> GetConfigurationByObjValue(PlatformSocketClient client, string objValue, string key)
        {
            string relative = string.IsNullOrEmpty(key)
                ? Path.Combine("config", objValue + ".csv")
                : Path.Combine("config", objValue, key + ".csv");
            return ReadParams(relative);
        }

        /// <summary>
        /// Writes the parameters to config/&lt;objValue&gt;/&lt;key&gt;.csv, one line ParamName,ParamValue
        /// each, in place of what it held. Answers the written parameters.
        /// </summary>
        public static Response<ConfigurationBuf> AddOrUpdateConfigurationByObjValue(PlatformSocketClient client, string objValue, string key, List<ConfigurationBuf> datas)
        {
            Response<ConfigurationBuf> resp = new Response<ConfigurationBuf>();
            string folder = Path.Combine(Root, "config", objValue);
            if (!Directory.Exists(folder))
            {
                resp.ErrorMsg = "material not found on the platform: " + objValue;
                return resp;
            }
            List<string> lines = new List<string>();
            foreach (ConfigurationBuf data in datas)
            {
                lines.Add(data.ParamName + "," + data.ParamValue);
            }
            File.WriteAllLines(Path.Combine(folder, key + ".csv"), lines);
            resp.Datas.AddRange(datas);
            resp.IsSuccess = true;
            return resp;
        }

        public static Response<MaterialTypeBuf> GetAllMaterial(PlatformSocketClient client)
        {
            Response<MaterialTypeBuf> resp = new Response<MaterialTypeBuf>();
            if (Find("materials.csv", resp, out string path))
            {
                foreach (string[] f in ReadLines(path, 2))
                {
                    resp.Datas.Add(new MaterialTypeBuf { MaterialId = f[0].Trim(), MaterialName = f[1].Trim() });
                }
                resp.IsSuccess = true;
            }
            return resp;
        }

        public static Response<MaterialParamBuf> GetMaterialParamByMaterialId(PlatformSocketClient client, string materialId)
        {
            Response<MaterialParamBuf> resp = new Response<MaterialParamBuf>();
            Response<ConfigurationBuf> lines = ReadParams(Path.Combine("materials", materialId, "params.csv"));
            foreach (ConfigurationBuf line in lines.Datas)
            {
                resp.Datas.Add(new MaterialParamBuf { ParamName = line.ParamName, ParamValue = line.ParamValue });
            }
            resp.IsSuccess = lines.IsSuccess;
            resp.ErrorMsg = lines.ErrorMsg;
            return resp;
        }

        private static string BlobPath(string materialId, string name, string key)
        {
            return string.IsNullOrEmpty(key)
                ? Path.Combine("materials", materialId, "blobs", name)
                : Path.Combine("materials", materialId, "blobs", key, name);
        }

        public static Response<BlobConfigBuf> GetBlobConfigByName(PlatformSocketClient client, string materialId, string name, string key)
        {
            Response<BlobConfigBuf> resp = new Response<BlobConfigBuf>();
            if (Find(BlobPath(materialId, name, key), resp, out string path))
            {
                resp.Datas.Add(new BlobConfigBuf { Content = ByteString.CopyFrom(File.ReadAllBytes(path)) });
                resp.IsSuccess = true;
            }
            return resp;
        }

        public static Response<NgTemplateBuf> GetNgTemplateByMaterialId(PlatformSocketClient client, string materialId)
        {
            Response<NgTemplateBuf> resp = new Response<NgTemplateBuf>();
            if (Find(Path.Combine("materials", materialId, "ngtemplate.txt"), resp, out string path))
            {
                resp.Datas.Add(new NgTemplateBuf { TemplateId = File.ReadAllText(path).Trim() });
                resp.IsSuccess = true;
            }
            return resp;
        }

        public static Response<NgTemplateItemBuf> GetNgTemplateByTemplateId(PlatformSocketClient client, string templateId)
        {
            Response<NgTemplateItemBuf> resp = new Response<NgTemplateItemBuf>();
            if (Find(Path.Combine("ngtemplates", templateId + ".csv"), resp, out string path))
            {
                foreach (string[] f in ReadLines(path, 3))
                {
                    if (!int.TryParse(f[0].Trim(), out int itemNo))
                    {
                        resp.ErrorMsg = "bad ItemNo in " + path + ": " + f[0];
                        resp.Datas.Clear();
                        return resp;
                    }
                    resp.Datas.Add(new NgTemplateItemBuf { ItemNo = itemNo, ItemName = f[1].Trim(), ItemDisplayColor = f[2].Trim() });
                }
                resp.IsSuccess = true;
            }
            return resp;
        }

        /// <summary>
        /// Stores the content as materials/&lt;MaterialId&gt;/blobs/[&lt;key&gt;/]&lt;fileName&gt;.
        /// The stand-in's layout keeps no file type or category. Answers the stored blob.
        /// </summary>
        public static Response<BlobConfigBuf> AddOrUpdateBlobConfig(PlatformSocketClient client, string fileName, string fileType, string materialId, string category, byte[] content, string key)
        {
            Response<BlobConfigBuf> resp = new Response<BlobConfigBuf>();
            if (!Directory.Exists(Root))
            {
                resp.ErrorMsg = "platform folder not found: " + Root;
                return resp;
            }
            string path = Path.Combine(Root, BlobPath(materialId, fileName, key));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
            resp.Datas.Add(new BlobConfigBuf { Content = ByteString.CopyFrom(content) });
            resp.IsSuccess = true;
            return resp;
        }
    }
}
