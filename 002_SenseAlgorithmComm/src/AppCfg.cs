/*
 * Holds the process-wide configuration of the algorithm service as a lazily created singleton, and
 * moves that configuration between local XML files and the remote platform reached through
 * PlatformSocketClient. ReadCfg starts the platform client on its first call and loads
 * appconfig.xml. It then fills the product list either from the platform (LoadHostDatas) or from
 * numbered product folders on disk (LoadLocalDatas), and settles which product is current. SaveCfg
 * writes appconfig.xml and each product.xml, and on request pushes the set product's position
 * parameters and files back to the platform. InitFileTime records file write times that SaveCfg
 * later compares so that only changed files are uploaded, and the static byte and XML helpers at
 * the end serve both directions.
 */
using Google.Protobuf;
using Sense.Client.Proto;
using Sense.Client.SDK;
using Sense.Socket.AOIClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// 程序配置
    /// </summary>
    public class AppCfg
    {
        /// <summary>
        /// The single AppCfg object, created on the first read of Instance; the static LanPort and
        /// Cfg properties read this field directly instead of going through Instance.
        /// </summary>
        private static AppCfg instance;
        /// <summary>
        /// Network port settings exposed through the static LanPort property; the constructor
        /// creates them empty.
        /// </summary>
        private LanInfo lanPort;

        /// <summary>
        /// A relative file name, so File.Exists and the XML reads resolve it against the process's
        /// current directory rather than baseDirectory; the two only agree when the process starts
        /// in its own folder.
        /// </summary>
        private static string AppConfigFile = "appconfig.xml";

        private static string AppConfigPath = "";

        /// <summary>
        /// Application base folder from the AppDomain. Product folders are built by appending the
        /// numeric product id with no separator, e.g. id 12 gives "&lt;base&gt;12/", so these paths
        /// rely on BaseDirectory ending in a separator, which it normally does.
        /// </summary>
        private string baseDirectory = "";

        /// <summary>
        /// Maps a full file path to the write time that InitFileTime recorded. SaveCfg compares
        /// current write times against it to pick the position files to upload. It is static, so
        /// every caller shares one snapshot.
        /// </summary>
        private static Dictionary<string,DateTime> fileLastTime= new Dictionary<string, DateTime>();

        /// <summary>
        /// The loaded configuration. ReadCfg and LoadLocalDatas replace the whole object by
        /// deserializing appconfig.xml, so a reference taken from Cfg before a reload still points
        /// at the old object.
        /// </summary>
        private AppCfgInfo CfgInfo = null;

        /// <summary>
        /// 初始化一次
        /// </summary>
        private static bool isFirst = true;
        /// <summary>
        /// Creates the singleton on first access. The static Cfg and LanPort properties depend on
        /// this having run at least once.
        /// </summary>
        public static AppCfg Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AppCfg();
                }
                return instance;
            }
        }

        /// <summary>
        /// Private, so the only instance comes through Instance. Setting isFirst to true marks the
        /// platform client as not started, so the first ReadCfg, or the first committed SaveCfg,
        /// performs the start-up.
        /// </summary>
        private AppCfg()
        {
            CfgInfo = new AppCfgInfo();
            baseDirectory= AppDomain.CurrentDomain.BaseDirectory;
            isFirst = true;
            lanPort = new LanInfo();
            
        }

        /// <summary>
        /// Reads the instance field, not Instance, so it throws NullReferenceException if Instance
        /// has never been accessed.
        /// </summary>
        public static LanInfo LanPort=> instance.lanPort;
        
        /// <summary>
        /// 配置信息
        /// </summary>
        public static AppCfgInfo Cfg
        {
            get
            {
                // Like LanPort, this needs Instance to have been accessed first. It returns
                // whichever AppCfgInfo the latest reload installed.
                return instance.CfgInfo;
            }
        }


        /// <summary>
        /// 读取配置
        /// </summary>
        public bool ReadCfg(out string msg, bool update = false, bool offline = false, bool isHost = false)
        {
            // The result is the chosen loader's return value, so it is true only when that loader
            // succeeded. msg is filled by the loader, e.g. "任务超时" when the platform's general
            // parameters cannot be fetched.
            msg = "";
            bool forResult = false;
            // The host flag is handed to BLL before anything can throw, so it is set even when
            // loading later fails.
            BLL.IsHost = isHost;
            try
            {

                // First-call start-up: registers the client, sets a 15-second point-to-point limit
                // and runs the client loop on a background thread, so this call does not block on
                // it and the thread does not keep the process alive at exit. After that,
                // appconfig.xml is loaded, or defaults are used when the file is missing.
                if (isFirst)
                {
                    //远程服务以PC端解决方案Main对象注册
                    PlatformSocketClient.Instance.Init("AOIAlgorithm");
                    //默认点对点消息15秒以内都是成功的
                    PlatformSocketHandler.milliseconds = 15*1000;
                    //开启远程服务
                    Thread t = new Thread(() => PlatformSocketClient.Instance.Start())
                    {
                        IsBackground = true
                    };
                    t.Start();

                    // Cleared before the file read, so if deserialization throws, the catch block
                    // below is what sets it back to true.
                    isFirst = false;
                    if (File.Exists(AppConfigFile))
                    {
                        instance.CfgInfo = APSerializer.XmlDeserialize<AppCfgInfo>(AppConfigFile);
                    }
                    else
                    {
                        instance.CfgInfo = new AppCfgInfo();
                    }


                }

                // offline selects the disk scan. Otherwise the platform is queried, and isHost
                // decides where the product.xml is read from.
                if (!offline)
                {
                    forResult = LoadHostDatas(out msg,isHost);

                }
                else
                {
                    forResult = LoadLocalDatas(out msg);

                }

                
                // Resolves the current product from currrentProductID. Example: products with ids
                // 3 and 7 and currrentProductID 5 give no match. If that yields null, product 3
                // becomes current and currrentProductID is rewritten to 3. With an empty list,
                // CurrProduct simply stays null.
                instance.CfgInfo.CurrProduct = instance.CfgInfo.GetProduct(instance.CfgInfo.currrentProductID);
                if (instance.CfgInfo.CurrProduct ==null && instance.CfgInfo.products.Count > 0)
                {
                    AppLog.Error("未能成功获取到当前在检料型：" + instance.CfgInfo.currrentProductID + ",将以料型列表内第一个id:" + instance.CfgInfo.products[0].id + "作为在检料型");
                    instance.CfgInfo.CurrProduct = instance.CfgInfo.products[0];
                    instance.CfgInfo.currrentProductID = instance.CfgInfo.products[0].id;
                }
                
                // setProductID must name a loaded product. If it does not, it follows
                // currrentProductID, which after the step above is the first product's id whenever
                // the list is non-empty.
                if (instance.CfgInfo.GetProduct(instance.CfgInfo.setProductID)==null)
                {
                    AppLog.Error("当前设置在检料型ID:" + instance.CfgInfo.setProductID + "不存在,将设置为currrentProductID:" + instance.CfgInfo.currrentProductID);
                    instance.CfgInfo.setProductID = instance.CfgInfo.currrentProductID;
                }
                
                //强制进入结果页
                instance.CfgInfo.showMode = false;
                if (isFirst)
                {
                    isFirst = false;
                }

            }
            catch (Exception ex)
            {
                AppLog.Error("ReadCfg Error:" + ex);
                // Resetting isFirst makes the next ReadCfg repeat the client registration, start
                // another client thread and reload appconfig.xml. forResult keeps the loader's
                // value if the loader had already returned before the exception; otherwise it
                // stays false.
                isFirst = true;
            }

            return forResult;

        }

        /// <summary>
        /// 从本地加载
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool LoadLocalDatas(out string msg)
        {
            // msg is left empty on every path; failures here are only logged.
            msg = "";

            // Reloads appconfig.xml without the File.Exists check used in ReadCfg's first-call
            // branch, and replaces whatever ReadCfg had loaded.
            instance.CfgInfo = APSerializer.XmlDeserialize<AppCfgInfo>(AppConfigFile);


            // Each immediate subfolder whose name parses as Int32 is taken as a product id: "12"
            // and "007" give 12 and 7, while "logs" or "Pos1" are ignored.
            string[] directorys = Directory.GetDirectories(baseDirectory);
           
            List<int> productIDs = new List<int>();
            foreach (string prossName in directorys)
            {
                //获取目录名称，作为料型id
                string psName = Path.GetFileName(prossName);
                if (Int32.TryParse(psName, out int id))
                {
                    productIDs.Add(id);
                    
                }
            }
            // With no numeric folder, the product list from appconfig.xml is kept and false is
            // returned.
            if (productIDs.Count > 0)
            {
                // The list is rebuilt from the folders alone, so products listed in appconfig.xml
                // but lacking a folder are dropped.
                instance.CfgInfo.products.Clear();
                foreach (var productIDNow in productIDs)
                {
                    string path = baseDirectory+ productIDNow+"/";
                    
                    ProductInfo mProduct = null;
                    // A folder without product.xml leaves mProduct null and reaches the error
                    // branch below.
                    if (File.Exists(baseDirectory + "/" + productIDNow + "/product.xml"))
                    {
                        mProduct = APSerializer.XmlDeserialize<ProductInfo>(path + "product.xml");
                        // The folder name, not any id stored in the XML, becomes the product id.
                        // xmlName records the path that SaveCfg and the write-back below use.
                        mProduct.id = productIDNow;
                        mProduct.xmlName = path + "product.xml";
                    }


                    if (mProduct!=null)
                    {
                        // A product.xml with no positions gets a single position with id 1, built
                        // from the product-level fields, so later code that walks Positions finds
                        // at least one entry for such a product.
                        if (mProduct.Positions.Count == 0)
                        {
                            PositionInfo p1 = new PositionInfo();
                            p1.id = 1;
                            p1.RectOffRow = mProduct.RectOffRow;
                            p1.RectOffCol = mProduct.RectOffCol;
                            p1.ImageChannelCount = mProduct.ImageChannelCount;
                            p1.UseAI = mProduct.UseAI;
                            p1.ImageType = mProduct.ImageType;
                            p1.GrayEnable = mProduct.GrayEnable;
                            p1.MergeChannel = mProduct.MergeChannel;
                            p1.match_threshold = mProduct.match_threshold;
                            p1.angle_min = mProduct.angle_min;
                            p1.angle_max = mProduct.angle_max;
                            p1.strong_thresh = mProduct.strong_thresh;
                            p1.ShmSize = mProduct.ShmSize;
                            p1.RegionModelRows = mProduct.RegionModelRows;
                            p1.RegionModelCols = mProduct.RegionModelCols;
                            p1.RegionModelAngles = mProduct.RegionModelAngles;
                            p1.ModelRows = mProduct.ModelRows;
                            p1.ModelCols = mProduct.ModelCols;
                            p1.ModelAngles = mProduct.ModelAngles;
                            p1.SerchScores = mProduct.SerchScores;
                            p1.LightModelEnables = mProduct.LightModelEnables;
                            p1.ChannelCount = mProduct.ChannelCount;
                            p1.ResizeRate = mProduct.ResizeRate;
                            p1.model_channel = mProduct.model_channel;
                            p1.mul_model_channel = mProduct.mul_model_channel;
                            p1.DistanceX = mProduct.DistanceX;
                            p1.DistanceY = mProduct.DistanceY;
                            p1.WaferWidth = mProduct.WaferWidth;
                            p1.WaferHeight = mProduct.WaferHeight;
                            p1.WaferSBWidthDown = mProduct.WaferSBWidthDown;
                            p1.WaferSBHeightDown = mProduct.WaferSBHeightDown;
                            p1.CropHeight = mProduct.CropHeight;
                            p1.CropWidth = mProduct.CropWidth;
                            p1.ShmWidth = mProduct.ShmWidth;
                            p1.ShmHeight = mProduct.ShmHeight;
                            p1.OverlapWidth = mProduct.OverlapWidth;
                            p1.OverlapHeight= mProduct.OverlapHeight;
                            p1.ScanRows= mProduct.ScanRows;
                            p1.ScanCols = mProduct.ScanCols;
                            p1.ScanCount = mProduct.ScanCount;
                            p1.SBDisJudge = mProduct.SBDisJudge;
                            p1.PreThre1 = mProduct.PreThre1;
                            p1.PreThre2 = mProduct.PreThre2;
                            p1.SBEnabled = mProduct.SBEnabled;
                            p1.SBDisX = mProduct.SBDisX;
                            p1.SBDisY = mProduct.SBDisY;
                            p1.DisRate = mProduct.DisRate;
                            p1.ModelZoomSize = mProduct.ModelZoomSize;
                            p1.ModelZoomScore = mProduct.ModelZoomScore;
                            p1.MatchType = mProduct.MatchType;
                            p1.AINGClasses = mProduct.AINGClasses;
                            p1.Regions = mProduct.Regions;
                            p1.MulRegions = mProduct.MulRegions;
                            p1.RotateMatch = mProduct.RotateMatch;
                            p1.RoughMatch = mProduct.RoughMatch;
                            p1.MarkMatch = mProduct.MarkMatch;
                            p1.MarkMatchs = mProduct.MarkMatchs;
                            p1.ChipCount = mProduct.ChipCount;
                            p1.MulChipRegions = mProduct.MulChipRegions;
                            p1.FineMatchs = mProduct.FineMatchs;

                            p1.IsReduceSave =mProduct.IsReduceSave;

                            mProduct.Positions.Add(p1);
                        }

                        

                        // Refreshes each defect's class name from its defect ID through the
                        // product's NG class list, so the names follow renamed classes. Only the
                        // product-level MulRegions are handled here, not those of the positions.
                        foreach (List<RegionInfo> ri in mProduct.MulRegions)
                        {
                            foreach (RegionInfo rii in ri)
                            {
                                rii.HeiDianDefect.defectClass = mProduct.GetNGClassName(rii.HeiDianDefect.defectID);
                                rii.HeiXianDefect.defectClass = mProduct.GetNGClassName(rii.HeiXianDefect.defectID);
                                rii.HeiDianDefect1.defectClass = mProduct.GetNGClassName(rii.HeiDianDefect1.defectID);
                                rii.HeiXianDefect1.defectClass = mProduct.GetNGClassName(rii.HeiXianDefect1.defectID);
                                rii.offsetDefect.defectClass = mProduct.GetNGClassName(rii.offsetDefect.defectID);
                                rii.psLinesDefect.defectClass = mProduct.GetNGClassName(rii.psLinesDefect.defectID);
                                rii.MeasureDefect.defectClass = mProduct.GetNGClassName(rii.MeasureDefect.defectID);
                                rii.LinesDefect.defectClass = mProduct.GetNGClassName(rii.LinesDefect.defectID);

                                // Ensures both colorPlus lists hold at least one entry, adding a
                                // default ColorPlus when a list is empty.
                                if(rii.HeiDianDefect1.colorPlus.Count==0) rii.HeiDianDefect1.colorPlus.Add(new ColorPlus());
                                if (rii.HeiXianDefect1.colorPlus.Count == 0) rii.HeiXianDefect1.colorPlus.Add(new ColorPlus());
                            }
                        }
                        // The normalized product, including any position synthesized above, is
                        // written back to its own product.xml before it is added, so the file on
                        // disk is rewritten on every offline load.
                        APSerializer.XmlSerialize<ProductInfo>(mProduct, mProduct.xmlName);
                        instance.CfgInfo.products.Add(mProduct);
                    }
                    else
                    {
                        // The product id is skipped; the remaining folders are still processed.
                        AppLog.Error("本地和远程数据都无此料型的product.xml文件，请手动配置！id:"+ productIDNow);
                    }
                }

            }
            else
            {
                Logger.LogError("读取数据库所有料型参数出错："+ productIDs.Count);
                return false;
            }



            // Returns true once any numeric folder existed, even if none of them produced a
            // product.
            return true;
        }

       

        /// <summary>
        /// 从远程加载
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool LoadHostDatas(out string msg,bool isHost=false)
        {
            // msg is set only on the general-parameter failure below; every other problem is
            // logged and loading carries on.
            msg = "";
          
            //读取算法主机通用配置
            var GeneralResp= PlatformSocketHandler.GetConfigurationByObjValue(PlatformSocketClient.Instance, "AlgorithmGeneralParam", "");

            // Each parameter list becomes a name-to-value map. When a name repeats, the first
            // value wins: two "led_type" entries "4" then "5" leave 4.
            Dictionary<string,string> generalDic = new Dictionary<string, string>();
            if (GeneralResp.IsSuccess)
            {
                foreach (var item in GeneralResp.Datas)
                {
                    if (!generalDic.ContainsKey(item.ParamName))
                    {
                        generalDic.Add(item.ParamName, item.ParamValue);
                    }
                }
            }
            else
            {
                // Returning here leaves the product list exactly as appconfig.xml had it.
                AppLog.Error("获取远程数据失败：" + GeneralResp.ErrorMsg);
                msg = "任务超时";
                return false;
            }

            //读取led_type，作为当前需要检查的料型
            int tmpInt = 1;
            // led_type picks the product id to inspect. A missing or non-numeric value leaves the
            // id from appconfig.xml unchanged.
            bool sucOne = generalDic.TryGetValue("led_type", out string valStr1) && Int32.TryParse(valStr1, out tmpInt);
            if (sucOne)
            {
                Cfg.currrentProductID = tmpInt;
            }
            else {AppLog.Error("获取远程数据失败：AppCfg.Cfg.currrentProductID,led_type");}
            AppLog.Info("当前在检型号ID,currrentProductID:" + Cfg.currrentProductID);


            bool value2 = false;
            // bool.TryParse accepts "true" or "False" in any letter case, but not "1" or "0". A
            // value that does not parse leaves the previous SaveNoChip.
            bool sucTwo = generalDic.TryGetValue("save_no_chip", out valStr1) && bool.TryParse(valStr1, out value2);
            if (sucTwo)
            {
                AppCfg.Cfg.SaveNoChip = value2;
            }
            else
            {
                AppLog.Error("获取远程数据失败：AppCfg.Cfg.SaveNoChip,save_no_chip");
            }
            AppLog.Info("保存没有小料原图,SaveNoChip:" + AppCfg.Cfg.SaveNoChip);

            //之后是读取结果保存的磁盘
            string value3 = @"F";
            // TryGetValue writes null into value3 on a miss, so the "F" initializer never reaches
            // Cfg; the previous SaveDisk is kept instead.
            bool sucThree = generalDic.TryGetValue("save_disk", out value3);
            if (sucThree)
            {
                Cfg.SaveDisk=value3;
            }
            else
            {
                AppLog.Error("获取远程数据失败：AppCfg.Cfg.SaveDisk,save_disk");
            }
            // Only the drive letter is kept: "E:" or "E:/data" becomes "E".
            if (Cfg.SaveDisk.Length > 1) Cfg.SaveDisk = Cfg.SaveDisk.Substring(0, 1);
            AppLog.Info("文件保存路径,SaveDisk:" + Cfg.SaveDisk);

            //之后是读取结果保存的路径
           
            string value31 = "D:/SoftDatas/SingleImages/";
            // Same as save_disk: on a miss, value31 becomes null, the assignment is skipped and
            // the previous save_path stays.
            bool sucFour = generalDic.TryGetValue("save_path", out value31);
            if (sucFour)
            {
                AppCfg.Cfg.save_path = value31;
            }
            else
            {
                AppLog.Error("获取远程数据失败：AppCfg.Cfg.save_path,save_path");
            }
            AppLog.Info("小图保存路径,save_path:" + AppCfg.Cfg.save_path);

            bool value4 = false;
            bool sucFive = generalDic.TryGetValue("ng_need_save", out valStr1) && bool.TryParse(valStr1, out value4);
            if (sucFive)
            {
                AppCfg.Cfg.save_ng = value4;
            }
            else
            {
                AppLog.Error("获取远程数据失败：AppCfg.Cfg.save_ng,ng_need_save");
            }
            AppLog.Info("保存NG小图,save_ng:" + AppCfg.Cfg.save_ng);

            
            // value4 is reused from the ng_need_save parse, but it only reaches save_ok when this
            // parse succeeds.
            bool sucFive1 = generalDic.TryGetValue("ok_need_save", out valStr1) && bool.TryParse(valStr1, out value4);
            if (sucFive1)
            {
                AppCfg.Cfg.save_ok = value4;
            }
            else
            {
                AppLog.Error("获取远程数据失败：AppCfg.Cfg.save_ok,ok_need_save");
            }
            AppLog.Info("保存OK小图,save_ok:" + AppCfg.Cfg.save_ok);

            // A missing or non-numeric ok_save_count keeps the previous save_ok_count.
            int value1 = 1;
            bool sucSix = generalDic.TryGetValue("ok_save_count", out valStr1) && Int32.TryParse(valStr1, out value1);
            if (sucSix)
            {
                AppCfg.Cfg.save_ok_count = value1;
            }
            else
            {
                AppLog.Error("获取远程数据失败：AppCfg.Cfg.save_ok_count,ok_save_count");
            }
            AppLog.Info("保存OK小图数量,save_ok_count:" + AppCfg.Cfg.save_ok_count);


            //读取所有料型的信息
            var localMaterials = PlatformSocketHandler.GetAllMaterial(PlatformSocketClient.Instance);
            // The product list is cleared only after the material list has arrived. A failed query
            // keeps the old list and returns false.
            if (localMaterials.IsSuccess)
            {
                instance.CfgInfo.products.Clear();
                foreach (var local in localMaterials.Datas)
                {
                    string materialName = local.MaterialName;
                    string materialID = local.MaterialId;
                    var resp= PlatformSocketHandler.GetMaterialParamByMaterialId(PlatformSocketClient.Instance, materialID);
                    // A failed parameter query leaves this map empty. The double negation below
                    // reads as: AiId present and numeric gives its value, anything else gives 1,
                    // so such a material counts as product 1.
                    Dictionary<string, string> configDic = new Dictionary<string, string>();
                    if (resp.IsSuccess)
                    {
                        foreach (var item in resp.Datas)
                        {
                            if (!configDic.ContainsKey(item.ParamName))
                            {
                                configDic.Add(item.ParamName, item.ParamValue);
                            }
                        }
                    }

                    //读取料型配置（AiId字段为料型id）
                    int ledType_id = !(!configDic.TryGetValue("AiId", out string aiIdStr) || !Int32.TryParse(aiIdStr, out int aiId)) ? aiId : 1;

                    //与我们指定的料型号不同，不读取
                    if (ledType_id != AppCfg.Cfg.currrentProductID)
                    {
                        // Only materials whose id equals currrentProductID are loaded. After the
                        // loop, products holds just those: possibly one, several if materials
                        // share the id, or none.
                        AppLog.Info("循环到不是当前在检料型，继续循环其他料型！id = " + ledType_id);
                    }
                    else
                    {
                        //是我们要检的料型，继续读取，读取流程为：1）下载Product.xml文件至本地，反序列化生成product对象，在load其他配置文件，进行配置的替换
                        //2)当前product对象加入ProductInfo集合中
                        #region 1-读取料型Product.xml，获取料型基础配置

                        bool productLocalSuc = false;
                        // Non-host mode downloads product.xml to "<base><id>/product.xml". Host
                        // mode reads "<base>AlgorithmConfig/<materialID>/product.xml", which this
                        // method neither creates nor writes, so that file has to exist already.
                        string folderPath = baseDirectory + ledType_id + "/";
                        if (!isHost)
                        {
                            if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);
                        }
                        else
                        {
                            folderPath = Path.Combine(baseDirectory, "AlgorithmConfig", materialID) + "/";
                        }
                        AppLog.Info("主机模式：" + isHost + ",path:" + folderPath);
                        var productConfig = PlatformSocketHandler.GetBlobConfigByName(PlatformSocketClient.Instance, materialID, "product.xml", "");
                        // The download counts only if the call succeeded and returned a first blob
                        // with content. An empty product.xml is handled like a missing one.
                        productLocalSuc = productConfig.IsSuccess && productConfig.Datas.Count > 0 && productConfig.Datas[0].Content.ToArray().Length != 0;
                        string filePath = folderPath + "product.xml";
                        if (productLocalSuc)
                        {
                            if (!isHost)
                            {
                                //将xml存在本地
                                ByteToFile(filePath, productConfig.Datas[0].Content.ToArray());
                            }

                            //反序列化xml得到product对象
                            ProductInfo mProduct = APSerializer.XmlDeserialize<ProductInfo>(filePath);
                            // Platform identity overrides the XML: id, materialID, xmlName and the
                            // material name stored as model.
                            mProduct.id = ledType_id;
                            mProduct.materialID = materialID;
                            mProduct.xmlName = filePath;
                            mProduct.model = materialName;
                            AppLog.Debug("id:" + mProduct.id+",materialID:"+ mProduct.materialID);

                            #region 1.1通过获取NG模板，获取模板列表的id去读取模板

                            // Only the first NG template of the material is read. A failed request
                            // skips the whole merge and keeps the XML's classes as they are.
                            var ngTemplateResult= PlatformSocketHandler.GetNgTemplateByMaterialId(PlatformSocketClient.Instance, materialID);
                            AppLog.Info("ngTemplateResult.IsSuccess:" + ngTemplateResult.IsSuccess);
                            if (ngTemplateResult.IsSuccess)
                            {
                                AppLog.Info("ngTemplateResult.Datas.Count:" + ngTemplateResult.Datas.Count());
                                if (ngTemplateResult.Datas.Count() > 0)
                                {
                                    var templateId= ngTemplateResult.Datas[0].TemplateId;
                                    AppLog.Info("templateId:"+ templateId);

                                    var responseTemplateItems = PlatformSocketHandler.GetNgTemplateByTemplateId(PlatformSocketClient.Instance, templateId);
                                    if (responseTemplateItems.IsSuccess)
                                    {
                                        List<NgTemplateItemBuf> nGTemplateItemInfos = responseTemplateItems.Datas;

                                        // Example of the merge: local classes {1 "dirt", 2
                                        // "crack"} and template items {2 "scratch", 3 "chip"} give
                                        // {1 "dirt", 2 "scratch", 3 "chip"} before the cleanup
                                        // below.
                                        foreach (var tmp in nGTemplateItemInfos)
                                        {
                                            DefectClass defectClass = new DefectClass();
                                            defectClass.Color = tmp.ItemDisplayColor;
                                            defectClass.DefectName = tmp.ItemName;
                                            defectClass.ID = (int)tmp.ItemNo;
                                            AppLog.Info("ID:" + defectClass.ID);
                                            AppLog.Info("DefectName:" + defectClass.DefectName);
                                            //从远程服务读取的模板项，新的ID加入列表，已有的ID更新名称和颜色
                                            var vs = mProduct.GetDefectByID(defectClass.ID);
                                            // IDs new to the product are appended. Existing ones
                                            // get the template's name and colour, so local
                                            // thresholds and the report ID tied to that ID are kept.
                                            if (vs == null)
                                            {
                                                mProduct.NGClasses.Add(defectClass);
                                            }
                                            else
                                            {
                                                vs.DefectName = defectClass.DefectName;
                                                vs.Color = defectClass.Color;
                                            }
                                        }

                                        //去除模板中已不存在或重名的缺陷类别
                                        AppLog.Info("product.NGClasses:" + mProduct.NGClasses.Count);
                                        // Cleanup repeats whole passes until a pass removes
                                        // nothing. A class is dropped when its name is not among
                                        // the template item names, or when an earlier class has
                                        // the same name. Continuing the example, 1 "dirt" is not
                                        // in the template, which leaves {2 "scratch", 3 "chip"}.
                                        while (true)
                                        {
                                            bool right = true;
                                            for (int i = 0; i < mProduct.NGClasses.Count; i++)
                                            {
                                                
                                                bool flag = false;
                                                bool tmp = false;
                                                for (int j = 0; j < nGTemplateItemInfos.Count; j++)
                                                {
                                                    if (nGTemplateItemInfos[j].ItemName == mProduct.NGClasses[i].DefectName)//判断该料号下的NG列表的某一种类名在从数据库读取的该料号模板列表项下有没有
                                                    {
                                                        flag = true;//有
                                                        break;
                                                    }
                                                }
                                                // Duplicates are checked only against entries before
                                                // i, so the first class with a repeated name
                                                // survives.
                                                for(int k = 0; k < i; k++)
                                                {
                                                    if(mProduct.NGClasses[i].DefectName==mProduct.NGClasses[k].DefectName)
                                                    {
                                                        tmp = true;//有
                                                        break;
                                                    }
                                                }

                                                if (!flag||tmp)
                                                {
                                                    // After RemoveAt, the next class shifts into index i
                                                    // and this pass steps past it. Setting right to
                                                    // false forces another full pass, which reaches that
                                                    // class.
                                                    mProduct.NGClasses.RemoveAt(i);
                                                    right = false;
                                                }
                                            }
                                            if (right)
                                            {
                                                break;
                                            }
                                        }

                                        AppLog.Info("product.NGClasses:" + mProduct.NGClasses.Count);
                                    }
                                }
                                else
                                {
                                    AppLog.Error("未成功读到NG模板，缺陷类别无法更新");
                                }

                            }


                            #endregion

                            #region 1.2-读取通用的配置信息，对料型Product.xml里的配置进行替换

                            // Material-wide parameters act as the fallback for every position key
                            // below.
                            var produceConfigRst = PlatformSocketHandler.GetConfigurationByObjValue(PlatformSocketClient.Instance, materialID, "");
                            Dictionary<string, string> produceConfigDic = new Dictionary<string, string>();
                            foreach (var item in produceConfigRst.Datas)
                            {
                                if (!produceConfigDic.ContainsKey(item.ParamName))
                                {
                                    produceConfigDic.Add(item.ParamName, item.ParamValue);
                                }
                            }

                            #endregion

                            #region 1.3 获取算法的位置信息，按编号匹配本地料型下position对象，进行配置替换

                          
                            // For each position, parameters stored under the object "Pos<id>",
                            // e.g. "Pos1", override the product.xml values, and a key missing
                            // there is looked up in the material-wide map. When the Pos request
                            // itself fails, the whole block is skipped and the XML values stay.
                            foreach (var position in mProduct.Positions)
                            {
                                var resPositoionConfig = PlatformSocketHandler.GetConfigurationByObjValue(PlatformSocketClient.Instance, materialID, "Pos" + position.id);
                                if (resPositoionConfig.IsSuccess)
                                {
                                    Dictionary<string, string> configDic1 = new Dictionary<string, string>();
                                    foreach (var item in resPositoionConfig.Datas)
                                    {
                                        if (!configDic1.ContainsKey(item.ParamName))
                                        {
                                            configDic1.Add(item.ParamName, item.ParamValue);
                                        }
                                    }

                                    // The initializer is used only when neither map has the key.
                                    // If a key exists but does not parse, TryParse writes 0 into
                                    // tmp41, and that 0 is assigned when the fallback also fails.
                                    // The same holds for the integer and boolean keys that follow.
                                    int tmp41 = 3;
                                    bool sucFrom = configDic1.TryGetValue("image_channels", out valStr1) && Int32.TryParse(valStr1, out tmp41);
                                    if (!sucFrom) { AppLog.Error("无Pos" + position.id + "节点！"); sucFrom = produceConfigDic.TryGetValue("image_channels", out valStr1) && Int32.TryParse(valStr1, out tmp41);}
                                    position.ChannelCount = tmp41;
                                    AppLog.Debug("Pos" + position.id + ",ChannelCount:" + position.ChannelCount);

                                    bool tmp4 = false;
                                    bool sucFrom41 = configDic1.TryGetValue("use_ai", out valStr1) && bool.TryParse(valStr1, out tmp4);
                                    if (!sucFrom41) { AppLog.Error("无Pos" + position.id + "节点！"); sucFrom41 = produceConfigDic.TryGetValue("use_ai", out valStr1) && bool.TryParse(valStr1, out tmp4);}
                                    position.UseAI = tmp4;
                                    AppLog.Debug("Pos" + position.id + ",UseAI:" + position.UseAI);

                                    string tmp3 = "byte";
                                    bool sucFrom4 = configDic1.TryGetValue("image_format", out tmp3); 
                                    if (!sucFrom4) { AppLog.Error("无Pos" + position.id + "节点！"); sucFrom4 = produceConfigDic.TryGetValue("image_format", out tmp3) ;}
                                    // TryGetValue writes null on a miss, so the "byte" default has
                                    // to be restored here.
                                    if (!sucFrom4) tmp3 = "byte";
                                    position.ImageType = tmp3;
                                    AppLog.Debug("Pos" + position.id + ",ImageType:" + position.ImageType);

                                    bool tmp5 = false;
                                    bool sucFrom5 = configDic1.TryGetValue("gray_enable", out valStr1) && bool.TryParse(valStr1, out tmp5);
                                    if (!sucFrom5) { AppLog.Error("无Pos" + position.id + "节点！"); sucFrom5 = produceConfigDic.TryGetValue("gray_enable", out valStr1) && bool.TryParse(valStr1, out tmp5);}
                                    position.GrayEnable = tmp5;
                                    AppLog.Debug("Pos" + position.id + ",GrayEnable:" + position.GrayEnable);

                                    int tmp7 = 30000000;
                                    bool sucFrom7 = configDic1.TryGetValue("shm_size", out valStr1) && Int32.TryParse(valStr1, out tmp7);
                                    if (!sucFrom7) { AppLog.Error("无Pos" + position.id + "节点！"); sucFrom7 = produceConfigDic.TryGetValue("shm_size", out valStr1) && Int32.TryParse(valStr1, out tmp7);}
                                    position.ShmSize = tmp7;
                                    AppLog.Debug("Pos" + position.id + ",ShmSize:" + position.ShmSize);

                                    int tmp8 = 1;
                                    bool sucFrom8 = configDic1.TryGetValue("space_width_threshold_sb_down", out valStr1) && Int32.TryParse(valStr1, out tmp8);
                                    if (!sucFrom8) { AppLog.Error("无Pos" + position.id + "节点！"); sucFrom8 = produceConfigDic.TryGetValue("space_width_threshold_sb_down", out valStr1) && Int32.TryParse(valStr1, out tmp8);}
                                    position.WaferSBWidthDown = tmp8;
                                    AppLog.Debug("Pos" + position.id + ", WaferSBWidthDown:" + position.WaferSBWidthDown);

                                    int tmp9 = 1;
                                    bool sucFrom9 = configDic1.TryGetValue("space_height_threshold_sb_down", out valStr1) && Int32.TryParse(valStr1, out tmp9);
                                    if (!sucFrom9) { AppLog.Error("无Pos" + position.id + "节点！"); sucFrom9 = produceConfigDic.TryGetValue("space_height_threshold_sb_down", out valStr1) && Int32.TryParse(valStr1, out tmp9);}
                                    position.WaferSBHeightDown = tmp9;
                                    AppLog.Debug("Pos" + position.id + ", WaferSBHeightDown:" + position.WaferSBHeightDown);


                                    int[] tmp10 = new int[2];
                                    // GetIntArray reads "(w,h)": "(512,384)" gives CropWidth 512
                                    // and CropHeight 384. Unlike the scalar keys, the crop size
                                    // stays at its XML value when neither source parses.
                                    bool sucFrom10 = configDic1.TryGetValue("img_crop_size", out valStr1) && GetIntArray(valStr1, out tmp10);
                                    if (!sucFrom10) { AppLog.Error("无Pos" + position.id + "节点！"); sucFrom10 = produceConfigDic.TryGetValue("img_crop_size", out valStr1) && GetIntArray(valStr1, out tmp10);}
                                    if (sucFrom10) { position.CropWidth = tmp10[0]; position.CropHeight = tmp10[1]; }
                                    AppLog.Debug("Pos" + position.id + ",CropWidth:"+ position.CropWidth);
                                    AppLog.Debug("Pos" + position.id + ",CropHeight:" + position.CropHeight);



                                    int[] tmp11 = new int[3];
                                    bool sucFrom11 = configDic1.TryGetValue("shm_image_size", out valStr1) && GetIntArray(valStr1, out tmp11);
                                    if (!sucFrom11) { AppLog.Error("无Pos" + position.id + "节点！"); sucFrom11 = produceConfigDic.TryGetValue("shm_image_size", out valStr1) && GetIntArray(valStr1, out tmp11);}
                                    // shm_image_size lists height first: "(1024,2048,3)" gives
                                    // ShmHeight 1024, ShmWidth 2048 and ImageChannelCount 3.
                                    if (sucFrom11) { position.ShmWidth = tmp11[1];position.ShmHeight = tmp11[0]; position.ImageChannelCount = tmp11[2]; }
                                    AppLog.Debug("Pos" + position.id + ",ShmWidth:" + position.ShmWidth);
                                    AppLog.Debug("Pos" + position.id + ",ShmHeight:" + position.ShmHeight);
                                    AppLog.Debug("Pos" + position.id + ",ImageChannelCount:" + position.ImageChannelCount);


                                    int[] tmp12 = new int[2];
                                    bool sucFrom12 = configDic1.TryGetValue("img_size", out valStr1) && GetIntArray(valStr1, out tmp12);
                                    if (!sucFrom12) { AppLog.Error("无Pos" + position.id + "节点！"); sucFrom12 = produceConfigDic.TryGetValue("img_size", out valStr1) && GetIntArray(valStr1, out tmp12);}
                                    // img_size lists width first: "(5472,3648)" gives WaferWidth
                                    // 5472 and WaferHeight 3648, the same order that SaveCfg
                                    // writes back.
                                    if (sucFrom12) { position.WaferWidth = tmp12[0];position.WaferHeight = tmp12[1];}
                                    AppLog.Debug("Pos" + position.id + ",WaferWidth:" + position.WaferWidth);
                                    AppLog.Debug("Pos" + position.id + ",WaferHeight:" + position.WaferHeight);


                                    int tmp13 = 1;
                                    bool sucFrom13 = configDic1.TryGetValue("dist_two_leds_w", out valStr1) && Int32.TryParse(valStr1, out tmp13);
                                    if (!sucFrom13) { AppLog.Error("无Pos" + position.id + "节点！"); sucFrom13 = produceConfigDic.TryGetValue("dist_two_leds_w", out valStr1) && Int32.TryParse(valStr1, out tmp13);}
                                    position.DistanceX = tmp13;

                                    int tmp14 = 1;
                                    bool sucFrom14 = configDic1.TryGetValue("dist_two_leds_h", out valStr1) && Int32.TryParse(valStr1, out tmp14);
                                    if (!sucFrom14) { AppLog.Error("无Pos" + position.id + "节点！"); sucFrom14 = produceConfigDic.TryGetValue("dist_two_leds_h", out valStr1) && Int32.TryParse(valStr1, out tmp14);}
                                    position.DistanceY = tmp14;
                                    AppLog.Debug("Pos" + position.id + ",DistanceX:" + position.DistanceX);
                                    AppLog.Debug("Pos" + position.id + ",DistanceY:" + position.DistanceY);

                                    int tmp15 = 1;
                                    bool sucFrom15 = configDic1.TryGetValue("overlap_w", out valStr1) && Int32.TryParse(valStr1, out tmp15);
                                    if (!sucFrom15) { AppLog.Error("无Pos" + position.id + "节点！"); sucFrom15 = produceConfigDic.TryGetValue("overlap_w", out valStr1) && Int32.TryParse(valStr1, out tmp15);}
                                    position.OverlapWidth = tmp15;

                                    int tmp16 = 1;
                                    bool sucFrom16 = configDic1.TryGetValue("overlap_h", out valStr1) && Int32.TryParse(valStr1, out tmp16);
                                    if (!sucFrom16) { AppLog.Error("无Pos" + position.id + "节点！"); sucFrom16 = produceConfigDic.TryGetValue("overlap_h", out valStr1) && Int32.TryParse(valStr1, out tmp16);}
                                    position.OverlapHeight = tmp16;
                                    AppLog.Debug("Pos" + position.id + ",OverlapWidth:" + position.OverlapWidth);
                                    AppLog.Debug("Pos" + position.id + ",OverlapHeight:" + position.OverlapHeight);
                                }

                                //匹配参数默认值
                                if (position.match_threshold == 0) position.match_threshold = 80;
                                // A zero counts as unset for these matching values, so a stored 0
                                // becomes the default: threshold 80, angle range -30 to 30, strong
                                // threshold 40.
                                if (position.angle_min == 0) position.angle_min = -30;
                                if (position.angle_max == 0) position.angle_max = 30;
                                if (position.strong_thresh == 0) position.strong_thresh = 40;

                                //按通道数补齐区域和光源模式
                                if (position.MulRegions.Count < position.ChannelCount)
                                {
                                    // Pads the per-channel lists up to ChannelCount. With
                                    // ChannelCount 3 and one MulRegions entry, two empty region
                                    // lists are added. Lists longer than ChannelCount are left as
                                    // they are.
                                    for (int i = position.MulRegions.Count; i < position.ChannelCount; i++)
                                    {
                                        position.MulRegions.Add(new List<RegionInfo>());
                                    }
                                }

                                if (position.LightModelEnables.Count < position.ChannelCount)
                                {
                                    // Padded channels start enabled.
                                    for (int i = position.LightModelEnables.Count; i < position.ChannelCount; i++)
                                    {
                                        position.LightModelEnables.Add(true);
                                    }
                                }

                                //前五个通道的光源模式从料型参数读取，读取失败时启用
                                for (int i = 0; i < position.ChannelCount; i++)
                                {
                                    // The key names are 1-based: index 0 reads IsLightModeEnable1.
                                    // Values come from configDic, the material's parameter list,
                                    // not the Pos map. Channels from the sixth on keep their XML
                                    // or padded value.
                                    if (i < 5)
                                    {
                                        bool lightEnable = true;
                                        if (configDic.TryGetValue("IsLightModeEnable" + (i + 1), out string lightStr) && bool.TryParse(lightStr, out bool lightParsed))
                                        {
                                            lightEnable = lightParsed;
                                        }
                                        position.LightModelEnables[i] = lightEnable;
                                    }
                                }

                                foreach (List<RegionInfo> ri in position.MulRegions)
                                {
                                    foreach (RegionInfo rii in ri)
                                    {
                                        // Done after the NG class merge, so the names reflect the
                                        // template's current names for each ID.
                                        rii.HeiDianDefect.defectClass = mProduct.GetNGClassName(rii.HeiDianDefect.defectID);
                                        rii.HeiXianDefect.defectClass = mProduct.GetNGClassName(rii.HeiXianDefect.defectID);
                                        rii.HeiDianDefect1.defectClass = mProduct.GetNGClassName(rii.HeiDianDefect1.defectID);
                                        rii.HeiXianDefect1.defectClass = mProduct.GetNGClassName(rii.HeiXianDefect1.defectID);
                                        rii.offsetDefect.defectClass = mProduct.GetNGClassName(rii.offsetDefect.defectID);
                                        rii.psLinesDefect.defectClass = mProduct.GetNGClassName(rii.psLinesDefect.defectID);
                                        rii.MeasureDefect.defectClass = mProduct.GetNGClassName(rii.MeasureDefect.defectID);
                                        rii.LinesDefect.defectClass = mProduct.GetNGClassName(rii.LinesDefect.defectID);

                                        //防止有些地方默认就是new List<>
                                        if (rii.HeiDianDefect1.colorPlus.Count == 0) rii.HeiDianDefect1.colorPlus.Add(new ColorPlus());
                                        if (rii.HeiXianDefect1.colorPlus.Count == 0) rii.HeiXianDefect1.colorPlus.Add(new ColorPlus());
                                    }
                                }

                                //按通道数补齐定位和匹配参数
                                for (int i = position.RegionModelRows.Count; i < position.ChannelCount; i++) position.RegionModelRows.Add(0);
                                // Padding uses 0 for model rows, columns and angles, a new
                                // MatchInfo for fine matches and 70 for search scores. Existing
                                // entries are kept and never trimmed.
                                for (int i = position.RegionModelCols.Count; i < position.ChannelCount; i++) position.RegionModelCols.Add(0);
                                for (int i = position.RegionModelAngles.Count; i < position.ChannelCount; i++) position.RegionModelAngles.Add(0);
                                for (int i = position.FineMatchs.Count; i < position.ChannelCount; i++) position.FineMatchs.Add(new MatchInfo());
                                for (int i = position.ModelRows.Count; i < position.ChannelCount; i++) position.ModelRows.Add(0);
                                for (int i = position.ModelCols.Count; i < position.ChannelCount; i++) position.ModelCols.Add(0);
                                for (int i = position.ModelAngles.Count; i < position.ChannelCount; i++) position.ModelAngles.Add(0);
                                for (int i = position.SerchScores.Count; i < position.ChannelCount; i++) position.SerchScores.Add(70);
                            }


                            #endregion
                            // The overrides exist only in memory until SaveCfg serializes the
                            // product to its xmlName.
                            instance.CfgInfo.products.Add(mProduct);
                            AppLog.Info("成功读取到料型：" + mProduct.id);
                        }
                        else
                        {
                            AppLog.Error("未能成功读取到料型的product.xml文件,id:" + ledType_id + ",model:" + materialName + ",materialID:" + materialID);
                        }

                        #endregion

                    }


                }




            }
            else
            {
                Logger.LogError("读取数据库所有料型参数出错：" + localMaterials.ErrorMsg);
                return false;
            }


            // Returns true whenever the material list arrived, even when no material matched and
            // products is now empty. In that case ReadCfg leaves CurrProduct null.
            return true;
        }
      
        /// <summary>
        /// 更新远程配置
        /// </summary>
        /// <returns></returns>
        private bool UpdateDatas()
        {
            // Nothing below changes forResult, so the method returns true on every path that does
            // not throw.
            bool forResult = true;


            //修改每一个料型的
            foreach (ProductInfo productInfo in instance.CfgInfo.products)
            {

                string materialID = productInfo.materialID;

                // Materials without an AiId parameter are skipped. The AiId value itself is not
                // compared with productInfo.id.
                var resp = PlatformSocketHandler.GetMaterialParamByMaterialId(PlatformSocketClient.Instance, materialID).Datas;
                var ledTypeId = resp.FirstOrDefault(i => i.ParamName == "AiId");
                if (ledTypeId != null)
                {
                    // Uses the product's local id folder even for products that LoadHostDatas read
                    // from the AlgorithmConfig folder in host mode.
                    string folderPath = baseDirectory + productInfo.id + "\\";
                    if (!Directory.Exists(folderPath))
                    {
                       
                        continue;
                    }
                    DirectoryInfo TheFolder = new DirectoryInfo(folderPath);
                    FileInfo[] filesInFolder = TheFolder.GetFiles();

                    //遍历同级路径文件信息
                    AppLog.Debug("推送本地文件至远程服务:.product.xml");
                    foreach (var file in filesInFolder.Where(i => i.Name == "product.xml"))
                    {
                        // product.xml is stored without a position folder (empty last argument).
                        // Position files below pass "Pos<id>", so the platform keeps them apart by
                        // position.
                        var productconfig = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, "product.xml", "xml", materialID, "ProductInfo", FileToByte(file.FullName), "");
                    }

                    #region 处理各个位置之下的文件

                    foreach (PositionInfo position in productInfo.Positions)
                    {
                        string posDir = "Pos" + position.id;
                        folderPath = baseDirectory + productInfo.id + "\\" + posDir + "/";
                        if (!Directory.Exists(folderPath))
                        {
                            continue;
                        }
                        TheFolder = new DirectoryInfo(folderPath);
                        filesInFolder = TheFolder.GetFiles();

                        AppLog.Debug("推送本地文件至远程服务:.hobj");
                        // Each extension has its own type and category labels: .tif goes up as
                        // "region", and only a file named exactly train.png is sent, as "train".
                        foreach (var file in filesInFolder.Where(i => i.Name.EndsWith(".hobj")))
                        {
                            var resp1 = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "hobj", materialID, "hobj", FileToByte(file.FullName), posDir);
                        }
                        AppLog.Debug("推送本地文件至远程服务:.tif");
                        foreach (var file in filesInFolder.Where(i => i.Name.EndsWith(".tif")))
                        {
                            var resp1 = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "tif", materialID, "region", FileToByte(file.FullName), posDir);
                        }
                        AppLog.Debug("推送本地文件至远程服务:.png");
                        foreach (var file in filesInFolder.Where(i => i.Name == "train.png"))
                        {
                            var resp1 = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, "train.png", "png", materialID, "train", FileToByte(file.FullName), posDir);
                        }

                        AppLog.Debug("推送本地文件至远程服务:.shm");
                        foreach (var file in filesInFolder.Where(i => i.Name.EndsWith(".shm")))
                        {
                            var resp1 = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "shm", materialID, "shm", FileToByte(file.FullName), posDir);
                        }
                        //切ng的bmp
                        AppLog.Debug("推送本地文件至远程服务:.bmp");
                        foreach (var file in filesInFolder.Where(i => i.Name.EndsWith(".bmp")))
                        {
                            var resp1 = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "bmp", materialID, "bmp", FileToByte(file.FullName), posDir);
                        }
                        //ai模型
                        AppLog.Debug("推送本地文件至远程服务:.trt");
                        foreach (var file in filesInFolder.Where(i => i.Name.EndsWith(".trt")))
                        {
                            var resp1 = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "trt", materialID, "trt", FileToByte(file.FullName), posDir);
                        }
                        AppLog.Debug("推送本地文件至远程服务:.yaml");
                        foreach (var file in filesInFolder.Where(i => i.Name.EndsWith(".yaml")))
                        {
                            var resp1 = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "yaml", materialID, "yaml", FileToByte(file.FullName), posDir);
                        }
                        AppLog.Debug("推送本地文件至远程服务:.dfm");
                        foreach (var file in filesInFolder.Where(i => i.Name.EndsWith(".dfm")))
                        {
                            var resp1 = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "dfm", materialID, "dfm", FileToByte(file.FullName), posDir);
                        }
                    }
                    #endregion

                }
            }

            return forResult;

        }

        public void InitFileTime()
        {
           // Snapshots only the set product. setProductID must name a loaded product; otherwise
           // mProduct is null and the Positions loop throws.
           int ledType_id = instance.CfgInfo.setProductID;
            //先清空，再存储
            fileLastTime.Clear();

            ProductInfo mProduct = instance.CfgInfo.GetProduct(ledType_id);

            // This key has an extra "/" after baseDirectory, so it matches no position file path.
            // SaveCfg compares only position files against the map.
            string folderPath = baseDirectory + "/"+ ledType_id + "/";
            string filePath = folderPath + "product.xml";
            FileInfo fileInfo = new FileInfo(filePath);
            // For a product.xml that does not exist, FileInfo returns a placeholder time instead
            // of throwing.
            fileLastTime.Add(filePath, fileInfo.LastWriteTime);


            //初始化各个料的文件修改时间
            foreach (PositionInfo position in mProduct.Positions)
            {
                string posDir = "Pos" + position.id;
                folderPath = baseDirectory + mProduct.id +"/"+ posDir + "/";
                // Missing position folders are skipped. Add throws on a repeated path, and the
                // Clear above keeps earlier calls from leaving duplicates.
                if (!Directory.Exists(folderPath))
                {
                    continue;
                }
                DirectoryInfo TheFolder = new DirectoryInfo(folderPath);
                FileInfo[] filesInFolder = TheFolder.GetFiles();
                foreach (FileInfo file in filesInFolder)
                {
                    fileLastTime.Add(file.FullName, file.LastWriteTime);
                }
            }
        }

        /// <summary>
        /// Writes appconfig.xml and each product's xmlName. With commit, it also syncs the set
        /// product to the platform, and commitAll uploads every position file instead of only the
        /// changed ones. Any exception makes it return false, with the steps already done left in
        /// place.
        /// </summary>
        public  bool SaveCfg(bool commit = false, bool commitAll = false)
        {
            bool forResult = true;
            try
            {
                AppLog.Debug("序列化本地文件:" + AppConfigFile);
                // appconfig.xml is written before the class names below are refreshed.
                APSerializer.XmlSerialize<AppCfgInfo>(instance.CfgInfo, AppConfigFile);
                
                foreach (ProductInfo mProduct in instance.CfgInfo.products)
                {
                    foreach (PositionInfo position in mProduct.Positions)
                    {
                        foreach (List<RegionInfo> ri in position.MulRegions)
                        {
                            foreach (RegionInfo rii in ri)
                            {
                                // Class names are refreshed from defect IDs before each product is
                                // serialized, so renamed NG classes appear in the saved XML.
                                rii.HeiDianDefect.defectClass = mProduct.GetNGClassName(rii.HeiDianDefect.defectID);
                                rii.HeiXianDefect.defectClass = mProduct.GetNGClassName(rii.HeiXianDefect.defectID);
                                rii.HeiDianDefect1.defectClass = mProduct.GetNGClassName(rii.HeiDianDefect1.defectID);
                                rii.HeiXianDefect1.defectClass = mProduct.GetNGClassName(rii.HeiXianDefect1.defectID);
                                rii.offsetDefect.defectClass = mProduct.GetNGClassName(rii.offsetDefect.defectID);
                                rii.psLinesDefect.defectClass = mProduct.GetNGClassName(rii.psLinesDefect.defectID);
                                rii.MeasureDefect.defectClass = mProduct.GetNGClassName(rii.MeasureDefect.defectID);
                                rii.LinesDefect.defectClass = mProduct.GetNGClassName(rii.LinesDefect.defectID);
                            }
                        }
                    }
                    AppLog.Debug("序列化本地文件product.xmlName");
                    APSerializer.XmlSerialize<ProductInfo>(mProduct, mProduct.xmlName);

                    //如果是当前设置的料型，勾选同步，则将配置同步到远程服务
                    if (mProduct.id == Cfg.setProductID & commit)
                    {
                        // Reached only for the set product, and only when commit is true. The
                        // non-short-circuit & evaluates both sides, which gives the same result as
                        // && here.
                        string materialID = mProduct.materialID;

                        // Starts the platform client if neither ReadCfg nor an earlier commit has
                        // done so, with the same steps as ReadCfg's first-call branch.
                        if (isFirst)
                        {
                            //远程服务以PC端解决方案Main对象注册
                            PlatformSocketClient.Instance.Init("AOIAlgorithm");
                            //默认点对点消息15秒以内都是成功的
                            PlatformSocketHandler.milliseconds = 15 * 1000;
                            //开启远程服务
                            Thread t = new Thread(() => PlatformSocketClient.Instance.Start())
                            {
                                IsBackground = true
                            };
                            t.Start();

                            isFirst = false;

                        }

                        foreach (PositionInfo position in mProduct.Positions)
                        {
                            // Only four keys are updated: image_channels, img_size,
                            // dist_two_leds_w and dist_two_leds_h. They must already exist on the
                            // platform, because missing keys are not added. A position with no
                            // stored parameters is skipped.
                            var respPositionConfig = PlatformSocketHandler.GetConfigurationByObjValue(PlatformSocketClient.Instance, materialID, "Pos" + position.id);
                            // The fetched parameters are changed in this list, which is then sent
                            // back to the platform.
                            if (respPositionConfig.IsSuccess && respPositionConfig.Datas.Count > 0)
                            {
                                var modifyDatas = respPositionConfig.Datas;

                                var mChannelCount = modifyDatas.FirstOrDefault(t => t.ParamName == "image_channels");
                                if (mChannelCount != null) mChannelCount.ParamValue = position.ChannelCount.ToString();

                                var mWafferWidth = modifyDatas.FirstOrDefault(t => t.ParamName == "img_size");
                                // Written as "(WaferWidth,WaferHeight)", e.g. "(5472,3648)", the
                                // order LoadHostDatas reads back through GetIntArray.
                                if (mWafferWidth != null) mWafferWidth.ParamValue = "(" + position.WaferWidth + "," + position.WaferHeight + ")";

                                var mDistanceX = modifyDatas.FirstOrDefault(t => t.ParamName == "dist_two_leds_w");
                                if (mDistanceX != null) mDistanceX.ParamValue = position.DistanceX.ToString();

                                var mDistanceY = modifyDatas.FirstOrDefault(t => t.ParamName == "dist_two_leds_h");
                                if (mDistanceY != null) mDistanceY.ParamValue = position.DistanceY.ToString();

                                PlatformSocketHandler.AddOrUpdateConfigurationByObjValue(PlatformSocketClient.Instance, materialID, "Pos" + position.id, modifyDatas);

                            }
                        }


                       
                        var resp = PlatformSocketHandler.GetMaterialParamByMaterialId(PlatformSocketClient.Instance, materialID).Datas;
                        var ledTypeId = resp.FirstOrDefault(i => i.ParamName == "AiId");
                        if (ledTypeId != null)
                        {
                            string folderPath = baseDirectory + mProduct.id + "/";
                            if (!Directory.Exists(folderPath))
                            {

                                // continue skips the rest of this product, including InitFileTime,
                                // so the old snapshot stays.
                                continue;
                            }
                            DirectoryInfo TheFolder = new DirectoryInfo(folderPath);
                            FileInfo[] filesInFolder = TheFolder.GetFiles();

                            //遍历同级路径文件信息
                            AppLog.Debug("推送本地文件至远程服务:.product.xml");
                            foreach (var file in filesInFolder.Where(i => i.Name == "product.xml"))
                            {
                                var productconfig = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, "product.xml", "xml", materialID, "ProductInfo", FileToByte(file.FullName), "");
                            }

                            #region 处理各个位置之下的文件

                            foreach (PositionInfo position in mProduct.Positions)
                            {
                                string posDir = "Pos" + position.id;
                                folderPath = baseDirectory + mProduct.id + "/" + posDir + "/";
                                if (!Directory.Exists(folderPath))
                                {
                                    continue;
                                }
                                TheFolder = new DirectoryInfo(folderPath);
                                filesInFolder = TheFolder.GetFiles();
                                // Without commitAll, a file is uploaded only when its write time
                                // is later than the one recorded by InitFileTime.
                                if (!commitAll)
                                {
                                    // 先取出文件信息
                                    foreach (FileInfo fileget in filesInFolder)
                                    {

                                        string filePath = fileget.FullName;

                                        // 记录文件最后修改时间
                                        DateTime lastSaveTime = fileget.LastWriteTime;
                                        // 取出之前保存的文件信息
                                        DateTime lastSaveTime1;
                                        // A path missing from the snapshot leaves lastSaveTime1 at
                                        // default(DateTime), so any file added since the snapshot
                                        // counts as changed.
                                        fileLastTime.TryGetValue(filePath, out lastSaveTime1);

                                        if ((lastSaveTime - lastSaveTime1).TotalMilliseconds > 0)
                                        {
                                            // The extension without its dot serves as both type
                                            // and category: "model.hobj" goes up as "hobj"/"hobj",
                                            // unlike UpdateDatas, which maps .tif to "region". A
                                            // file without an extension gets empty labels.
                                            string ex = Path.GetExtension(fileget.Name);
                                            // 将文件信息上传
                                            var resp1 = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, fileget.Name, ex.TrimStart('.'), materialID, ex.TrimStart('.'), FileToByte(fileget.FullName), posDir);
                                            AppLog.Debug("上传文件:" + fileget.Name);

                                        }
                                    }
                                }
                                else
                                {
                                    foreach (var file in filesInFolder)
                                    {
                                        string ex = Path.GetExtension(file.Name);
                                        var resp1 = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, ex.TrimStart('.'), materialID, ex.TrimStart('.'), FileToByte(file.FullName), posDir);
                                        AppLog.Debug("上传文件:" + file.Name);

                                    }
                                }
                            }

                            // Takes a new snapshot after the upload, so the next save without
                            // commitAll sends only later edits. It snapshots setProductID, which
                            // equals this product's id here.
                            InitFileTime();

                            #endregion

                        }
                    }


                }

            }
            catch (Exception ex)
            {
                forResult = false;
                AppLog.Error("SaveCfg Error:" + ex);
            }
            return forResult;
        }


        /// <summary>
        /// Uploads flat files from "D:\Project\config\&lt;AiId value&gt;" for each material with an
        /// AiId, without position folders. It does not register or start the client itself. Six
        /// file kinds upload with Parallel.ForEach, so calls share PlatformSocketClient.Instance
        /// concurrently; .trt and .yaml go one at a time.
        /// </summary>
        public static void LoadData()
        {
            string baseDirection = "D:\\Project\\config";

            List<MaterialTypeBuf> materials = PlatformSocketHandler.GetAllMaterial(PlatformSocketClient.Instance).Datas;

            foreach (MaterialTypeBuf local in materials)
            {
                string materialID = local.MaterialId;
                List<MaterialParamBuf> products = PlatformSocketHandler.GetMaterialParamByMaterialId(PlatformSocketClient.Instance, materialID).Datas;
                var ledTypeId = products.FirstOrDefault(i => i.ParamName == "AiId");
                if (ledTypeId != null)
                {

                    // The folder name is AiId's raw text, not a parsed number: "12" gives
                    // "D:\Project\config\12".
                    string folderPath = Path.Combine(baseDirection, ledTypeId.ParamValue);
                    if (!Directory.Exists(folderPath))
                    {
                       
                        continue;
                    }
                    DirectoryInfo TheFolder = new DirectoryInfo(folderPath);
                    FileInfo[] filesInFolder = TheFolder.GetFiles();

                    Parallel.ForEach(filesInFolder.AsParallel().Where(i => i.Name.EndsWith(".hobj")), file =>
                    {
                        PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "hobj", materialID, "hobj", FileToByte(file.FullName), "");

                    });

                    Parallel.ForEach(filesInFolder.AsParallel().Where(i => i.Name.EndsWith(".tif")), file =>
                    {
                        PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "tif", materialID, "region", FileToByte(file.FullName), "");

                    });
                    // EndsWith("train.png") also matches names such as "a_train.png", and every
                    // match is uploaded under the name "train.png". The product.xml filter below
                    // behaves the same way.
                    Parallel.ForEach(filesInFolder.AsParallel().Where(i => i.Name.EndsWith("train.png")), file =>
                    {
                        PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, "train.png", "png", materialID, "train", FileToByte(file.FullName), "");

                    });
                    Parallel.ForEach(filesInFolder.AsParallel().Where(i => i.Name.EndsWith(".shm")), file =>
                    {
                        PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "shm", materialID, "shm", FileToByte(file.FullName), "");
                    });

                    Parallel.ForEach(filesInFolder.AsParallel().Where(i => i.Name.EndsWith("product.xml")), file =>
                    {
                        PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, "product.xml", "xml", materialID, "ProductInfo", FileToByte(file.FullName), "");
                    });

                    Parallel.ForEach(filesInFolder.AsParallel().Where(i => i.Name.EndsWith(".bmp")), file =>
                    {
                        PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "bmp", materialID, "bmp", FileToByte(file.FullName), "");
                    });

                    foreach (var file in filesInFolder.Where(i => i.Name.EndsWith(".trt")))
                    {
                        var resp1 = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "trt", materialID, "trt", FileToByte(file.FullName), "");
                    }

                    foreach (var file in filesInFolder.Where(i => i.Name.EndsWith(".yaml")))
                    {
                        var resp1= PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "yaml", materialID, "yaml", FileToByte(file.FullName), "");
                    }

            
                }

            }


        }

        /// <summary>
        /// 删除目录下所有文件
        /// </summary>
        /// <param name="path"></param>
        private void DeleteDirRecu(string path)
        {
            // Only a directory that is empty when visited is deleted. One holding files or
            // subdirectories has its files deleted and its subdirectories visited, but stays
            // itself. An exception is logged and stops the remaining work at that level.
            try
            {
                DirectoryInfo dir_Father = new DirectoryInfo(path);

                DirectoryInfo[] sonDirectoys = dir_Father.GetDirectories();
                FileInfo[] files = dir_Father.GetFiles();
                //空目录直接删除
                if (sonDirectoys.Length + files.Length == 0)
                {
                    // The arrays were read before the delete, so both later blocks see zero
                    // entries and nothing further runs.
                    Directory.Delete(path, true);
                }

                //删除当前目录下文件
                if (files.Length != 0)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        string str = path + @"/" + files[i].Name.ToString();//设置每一个文件的路径
                        File.Delete(str);//删除文件
                    }
                }
                //删除下级目录
                if (sonDirectoys.Length != 0)
                {
                    for (int i = 0; i < sonDirectoys.Length; i++)
                    {
                        string str = path + @"/" + sonDirectoys[i].Name.ToString();
                        DeleteDirRecu(str);
                    }
                }
            }
            catch (Exception ex) { AppLog.Error("删除文件:" + ex.Message); }
        }


        /// <summary>
        /// Parses the text between the first "(" and the first ")" as comma-separated integers:
        /// "(512,384)" gives [512, 384] and true. A missing bracket gives null and false.
        /// </summary>
        private bool GetIntArray(string value, out int[] IntArray)
        {
            IntArray = null;
            bool success = true;
            int tIndex = value.IndexOf('(');
            int rIndex = value.IndexOf(')');
            if (tIndex != -1 && rIndex != -1)
            {
                string t = value.Substring(tIndex + 1, rIndex - tIndex - 1);
                string[] sArray = t.Split(',');
                if (sArray.Length > 0)
                {
                    IntArray = new int[sArray.Length];
                    for (int i = 0; i < sArray.Length; i++)
                    {
                        // The &= makes one failure sticky: "(5,x,7)" gives [5, 0, 0] and false,
                        // because 7 is zeroed once success is false. int.TryParse allows
                        // surrounding spaces, so "( 5, 7)" parses.
                        success &= int.TryParse(sArray[i], out int val);
                        IntArray[i] = success ? val : 0;
                    }
                }
                else
                    success = false;
            }
            else
                success = false;
            return success;
        }
        #region Byte数组和Xml文件转换
        /// <summary>
        /// 将Xml内容反序列化为实体对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="content"></param>
        /// <returns></returns>
        public static T Deserialize<T>(ByteString content)
        {
            // The ByteString is turned into a byte array, and an XmlSerializer for T reads the
            // object from a stream over it.
            var byteArray = content.ToByteArray();
            MemoryStream memStream = new MemoryStream(byteArray);
            memStream.Seek(0, SeekOrigin.Begin);
            XmlSerializer xmlSer = new XmlSerializer(typeof(T));
            var result = (T)xmlSer.Deserialize(memStream);
            memStream.Close();
            return result;
        }

        /// <summary>
        /// 将实体对象序列化为Xml
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static byte[] Serialize<T>(object obj)
        {
            byte[] bytes;
            using (MemoryStream memStream = new MemoryStream())
            {
                // The serializer is built for T, not for obj's runtime type, so obj must be a T,
                // or a subtype the serializer for T knows.
                var xmlTextWriter = new XmlSerializer(typeof(T));
                xmlTextWriter.Serialize(memStream, obj);
                bytes = memStream.ToArray();
            }

            return bytes;
        }
        #endregion

        #region 转换byte[]与文件
        /// <summary>
        /// 把文件转换成byte[]
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static byte[] FileToByte(string filepath)
        {
            byte[] byteBuffer;
            // Reads the whole file into a buffer sized by its Length, cast to int. FileMode.Open
            // throws when the file is missing.
            FileStream pFileStream = new FileStream(filepath, FileMode.Open, FileAccess.Read);
            byteBuffer = new byte[pFileStream.Length];
            pFileStream.Read(byteBuffer, 0, (int)pFileStream.Length);
            pFileStream.Close();
            return byteBuffer;
        }
        /// <summary>
        /// 把byte[]转换成文件
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="byteBuffer"></param>
        public static void ByteToFile(string filepath, byte[] byteBuffer)
        {
            // Creates missing parent folders first; WriteAllBytes then replaces any existing file.
            string path = System.IO.Path.GetDirectoryName(filepath);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            File.WriteAllBytes(filepath, byteBuffer);
        }
        #endregion
    }

   
}
