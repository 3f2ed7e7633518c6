/*
 * Runs the inspection of one batch of small patches at one inspection position. The constructor
 * takes this position's models and regions from the parameter file and from the product folder,
 * and prepares per-channel timing and offset lists. Once the caller has filled SmallInfos, Imgs
 * and SpaceImgs, ProcSmall refines each patch's pose by shape matching per channel, can also match
 * single chips, places each enabled region with a rigid transform and runs its configured checks.
 * The GetDefectCheck overloads pick the region and image a check reads, TransDefectData maps
 * results from a cropped merge image back, AddDefectData records them on the patch, and Dispose
 * releases what this object owns.
 */
using HalconDotNet;
using Sense.Client.Proto;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// 小料处理数据结构体
    /// </summary>
    public class SmallInfoMap : IDisposable
    {
        /// <summary>
        /// Every lookup in the parameter file is keyed by the position number (int)Pos and is done
        /// only when the key exists, so a missing entry leaves that field null. Files are read from
        /// the relative folder "&lt;product id&gt;/Pos&lt;n&gt;/", which resolves against the
        /// working directory: a product id that prints as 12 and position number 2 give "12/Pos2/".
        /// The per-channel lists that ProcSmall indexes (RegionTime, RowOffset, ColOffset,
        /// AngleOffset) are filled only when that folder exists.
        /// </summary>
        public SmallInfoMap(string cmdIndex, string waferTitle, ProductInfo currProduct, List<List<DeformInfo>> deforms, ParamFile paramFile, InspectPos pos)
        {
            //名称和信息
            CmdIndex = cmdIndex;
            WaferTitle = waferTitle;
            CurrProduct = currProduct;
            regionFiles = new List<string>();
            Pos = pos;
            // hModels is indexed by channel, and ProcSmall requires it to be non-empty; otherwise
            // the whole batch is rejected with an error log.
            if (paramFile.Models.ContainsKey((int)Pos)) hModels = paramFile.Models[(int)Pos];
            // hMulRegions is indexed [channel][region]. The folder block below reads
            // hMulRegions[i].Count for each channel, so when the product folder exists this entry
            // must be present with at least ChannelCount lists.
            if (paramFile.Regions.ContainsKey((int)Pos)) hMulRegions = paramFile.Regions[(int)Pos];
            // hChipModels and hMulChipRegions are indexed [channel][chip]. Chip matching in
            // ProcSmall runs only when hMulChipRegions has exactly ChannelCount lists.
            if (paramFile.ChipModels.ContainsKey((int)Pos)) hChipModels = paramFile.ChipModels[(int)Pos];
            if (paramFile.ChipRegions.ContainsKey((int)Pos)) hMulChipRegions = paramFile.ChipRegions[(int)Pos];
            // 加载芯片轮廓和匹配模板文件
            if (System.IO.File.Exists(CurrProduct.id.ToString() + "/Pos" + (int)pos + "/chip.shm"))
            {
                // The chip model is read only when chip.shm exists; otherwise ChipModel stays
                // null, which Dispose handles.
                ChipModel = new HShapeModel();
                ChipModel.ReadShapeModel(CurrProduct.id.ToString() + "/Pos" + (int)pos + "/chip.shm");
            }
            if (System.IO.File.Exists(CurrProduct.id.ToString() + "/Pos" + (int)pos + "/color.gmc"))
            {
                // The lines check passes a clone of this classifier to each call, so a product
                // that enables that check needs color.gmc in the folder. Without the file
                // MLPhandle stays null.
                MLPhandle = new HClassMlp();
                MLPhandle.ReadClassMlp(CurrProduct.id.ToString() + "/Pos" + (int)pos + "/color.gmc");
            }
            // Deforms keeps the caller's list itself, not a copy. Dispose disposes its entries and
            // nulls it, so this object takes ownership of them.
            Deforms = deforms;
            if (paramFile.ModelContours.ContainsKey((int)Pos)) ModelContours = paramFile.ModelContours[(int)Pos];
            if (paramFile.OffsetModels.ContainsKey((int)Pos)) OffsetModels = paramFile.OffsetModels[(int)Pos];
            // OcrMlp is not keyed by position, and Dispose does not release it.
            OcrMlp = paramFile.OcrMlp;
            // modelpath ends with a slash so that file names can be appended directly, for example
            // "<id>/Pos<n>/model_contour_0.hobj".
            string modelpath = currProduct.id.ToString() + "/Pos" + (int)Pos + "/";
            if (System.IO.Directory.Exists(modelpath))
            {
                addModels = new List<List<HShapeModel>>();
                string[] files = System.IO.Directory.GetFiles(modelpath, "*.shm");
                // When the folder exists, the contours read from its files replace any the
                // parameter file supplied above, with exactly one entry per channel.
                ModelContours = new List<HXLDCont>();
                // Each pass handles one configured channel and appends exactly one element to
                // ModelContours, RegionTime, RowOffset, ColOffset and AngleOffset, so all five are
                // indexed by channel afterwards.
                for (int i = 0; i < currProduct.GetPos((int)Pos).ChannelCount; i++)
                {
                    List<double> lst = new List<double>();
                    // RegionTime[i] gets one zero per loaded region of channel i, so ProcSmall can
                    // add each region's elapsed time at RegionTime[k][j].
                    for (int j = 0; j < hMulRegions[i].Count; j++)
                    {
                        lst.Add(0);
                    }
                    RegionTime.Add(lst);
                    HXLDCont c = new HXLDCont();
                    // Contour file names are numbered from 0, so model_contour_0.hobj holds
                    // channel 0's contour.
                    if (System.IO.File.Exists(modelpath + "model_contour_" + i.ToString() + ".hobj"))
                    {
                        c.ReadObject(modelpath + "model_contour_" + i.ToString() + ".hobj");
                        ModelContours.Add(c);
                    }
                    else
                    {
                        ModelContours.Add(null);
                    }
                    // Offsets start at zero. These are public lists, and ProcSmall adds channel
                    // k's values to the match pose whenever it places a region by the whole-patch
                    // transform and in the measure check.
                    RowOffset.Add(0);
                    ColOffset.Add(0);
                    AngleOffset.Add(0);
                }
            }
            // These keys are fixed timing buckets. The numeric prefixes keep them distinct where
            // the names repeat, which matters because Dictionary.Add throws on a duplicate key.
            // ProcSmall accumulates region placement time under the 01 key.
            OperaterTime.Add("01、切割转换区域", 0);
            OperaterTime.Add("02、黑白点", 0);
            OperaterTime.Add("03、黑白点", 0);
            OperaterTime.Add("04、Finger多金", 0);
            OperaterTime.Add("05、断开", 0);
            OperaterTime.Add("06、CBHuan", 0);
            OperaterTime.Add("07、CB主条", 0);
            OperaterTime.Add("08、Mesa缺失", 0);
            OperaterTime.Add("09、圈状", 0);
            OperaterTime.Add("10、Bin值", 0);
            OperaterTime.Add("11、PV残留", 0);
            OperaterTime.Add("12、跨区域", 0);
            OperaterTime.Add("13、多胞多晶", 0);
            OperaterTime.Add("14、暗断线", 0);
            OperaterTime.Add("15、少晶粒", 0);
            OperaterTime.Add("16、划痕", 0);
            OperaterTime.Add("17、灰度", 0);
            OperaterTime.Add("18、尺寸", 0);
            OperaterTime.Add("19、LD偏移", 0);
            OperaterTime.Add("20、字符", 0);
        }
        /// <summary>
        /// Leaves CurrProduct and every model and region field null. The private ones cannot be set
        /// afterwards, and Dispose handles this state.
        /// </summary>
        public SmallInfoMap()
        { }
        /// <summary>
        /// 指令ID
        /// </summary>
        public string CmdIndex { get; set; }
        /// <summary>
        /// 原图文件名集合，用于后续合并成一个big
        /// </summary>
        private List<string> regionFiles;
        /// <summary>
        /// 当前处理位置
        /// </summary>
        public InspectPos Pos { get; set; } = InspectPos.Pos1;
        /// <summary>
        /// ProcSmall requires this to be non-empty and uses the text before the first underscore as
        /// the result folder, so "A12_03" saves under save_path\A12\.
        /// </summary>
        public string WaferTitle { get; set; } = "";
        public ProductInfo CurrProduct { get; set; }
        /// <summary>
        /// 当前Pos的检测小料信息
        /// </summary>
        public List<SmallInfo> SmallInfos { get; set; } = new List<SmallInfo>();
        /// <summary>
        /// 图像集合
        /// </summary>
        public List<HImage> Imgs { get; set; } = new List<HImage>();
        /// <summary>
        /// Indexed [channel][space]. For an ImageSpace value v other than 原始, the image is at index
        /// v - 1, and the merge paths in GetDefectCheck read indexes 1 to 3. Dispose disposes every
        /// image in this list but does not dispose Imgs.
        /// </summary>
        public List<List<HImage>> SpaceImgs { get; set; } = new List<List<HImage>>();
        public HImage ImgEmp { get; set; } = null;
        /// <summary>
        /// 定义检测区域集合
        /// </summary>
        private List<HRegion> hRegions;
        /// <summary>
        /// 定位模板集合
        /// </summary>
        private List<HShapeModel> hModels;
        /// <summary>
        /// 芯片模板
        /// </summary>
        private List<List<HShapeModel>> hChipModels;
        /// <summary>
        /// Read from chip.shm in the constructor and released by Dispose.
        /// </summary>
        public HShapeModel ChipModel;
        /// <summary>
        /// Elapsed value of the whole ProcSmall call, as returned by TimeCount and cast to int.
        /// </summary>
        public int ProcTime { get; set; } = 0;//处理完成时间
        /// <summary>
        /// Set to true only when ProcSmall passed its input guard and finished the patch loop.
        /// Nothing here resets it.
        /// </summary>
        public bool ProcDone { get; set; } = false;
        /// <summary>
        /// 芯片匹配定位
        /// </summary>
        private List<List<HRegion>> hMulChipRegions;

        /// <summary>
        /// 模板，用于外观缺陷标注
        /// </summary>
        private List<HXLDCont> ModelContours = null;

        /// <summary>
        /// Taken from the parameter file's OffsetModels for this position when present, otherwise
        /// null.
        /// </summary>
        private List<List<HShapeModel[]>> OffsetModels;

        /// <summary>
        /// OCR模型
        /// </summary>
        private HOCRMlp OcrMlp = null;

        /// <summary>
        /// 定义检测区域集合
        /// </summary>
        private List<List<HRegion>> hMulRegions;

        /// <summary>
        /// 定义外扩的模板
        /// </summary>
        private List<List<HShapeModel>> addModels = null;

        /// <summary>
        /// Indexed [channel][item]. Once passed to the constructor it is owned by this object,
        /// since Dispose disposes each entry.
        /// </summary>
        public List<List<DeformInfo>> Deforms;
        /// <summary>
        /// 记录小料中大于阈值的像素个数的图像空间
        /// </summary>
        public List<HImage> ImgZooms { get; set; }
        /// <summary>
        /// A single DefectTool is shared by every check of every patch in this object, and
        /// ProcSmall calls it one check after another.
        /// </summary>
        public DefectTool _TDefect = new DefectTool();
        /// <summary>
        /// Totals accumulate across every patch and every call. The code here adds only to the 01
        /// key.
        /// </summary>
        public Dictionary<string, double> OperaterTime { get; set; } = new Dictionary<string, double>();
        /// <summary>
        /// Indexed [channel][region]. Each entry sums the time spent on that region over all
        /// patches, as measured by the per-region timer in ProcSmall.
        /// </summary>
        public List<List<double>> RegionTime { get; set; } = new List<List<double>>();


        /// <summary>
        /// Per-channel corrections in rows, columns and the match angle's units (radians), added on
        /// top of each region's own offset. These lists have entries only when the constructor
        /// found the product folder.
        /// </summary>
        public List<double> RowOffset { get; set; } = new List<double>();
        public List<double> ColOffset { get; set; } = new List<double>();
        public List<double> AngleOffset { get; set; } = new List<double>();

        /// <summary>
        /// BigIndex and RowIndex go into each result file name as Pos-BigIndex-RowIndex x
        /// patch-channel. Pos1, 0, 3, the first patch and channel 2 give "Pos1-0-3x1-2.jpg".
        /// </summary>
        public int BigIndex { get; set; } = 0;
        public int RowIndex { get; set; } = 0;

        /// <summary>
        /// ProcSmall replaces this on each call: it becomes an empty region when the position's
        /// IsReduceSave is set, and null otherwise. Dispose releases it.
        /// </summary>
        public HRegion ReduceRegion = null;
        /// <summary>
        /// 颜色识别句柄
        /// </summary>
        public HClassMlp MLPhandle = null;
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Each part is checked for null first, so Dispose handles an object from the
            // parameterless constructor and a second call. Afterwards SmallInfos, Deforms and
            // regionFiles are null, so the object must not be processed again. Fields taken from
            // the parameter file, Imgs and ModelContours are not released here.
            if (regionFiles != null)
            {
                regionFiles.Clear();
                regionFiles = null;
            }
            if (SpaceImgs != null && SpaceImgs.Count > 0)
            {
                for (int i = 0; i < SpaceImgs.Count; i++)
                {
                    if (SpaceImgs[i] != null && SpaceImgs.Count > 0)
                    {
                        for (int j = 0; j < SpaceImgs[i].Count; j++)
                        {
                            // The ?. operator skips null entries, so a space list that was only
                            // partly filled is handled too.
                            SpaceImgs[i][j]?.Dispose();
                            SpaceImgs[i][j] = null;
                        }
                        SpaceImgs[i].Clear();
                    }
                }
                SpaceImgs.Clear();
            }
            if (SmallInfos != null && SmallInfos.Count > 0)
            {
                for (int i = 0; i < SmallInfos.Count; i++)
                {
                    if (SmallInfos[i] != null)
                    {
                        // Each SmallInfo releases its own regions and results before the list is
                        // dropped.
                        SmallInfos[i].Dispose();
                        SmallInfos[i] = null;
                    }
                }
                SmallInfos.Clear();
                SmallInfos = null;
            }

            if (Deforms != null)
            {
                for (int i = 0; i < Deforms.Count; i++)
                {
                    if (Deforms[i] != null)
                    {
                        for (int j = 0; j < Deforms[i].Count; j++)
                        {
                            if (Deforms[i][j] != null)
                            {
                                Deforms[i][j].Dispose();
                                Deforms[i][j] = null;
                            }
                        }
                        Deforms[i].Clear();
                        Deforms[i] = null;
                    }
                }
                Deforms.Clear();
                Deforms = null;
            }
            // These three are the HALCON objects this class created or loaded itself. The ?.
            // operator covers the cases where they were never made.
            ReduceRegion?.Dispose();
            ReduceRegion = null;
            ChipModel?.Dispose();
            ChipModel = null;
            MLPhandle?.Dispose();
            MLPhandle = null;
        }

        /// <summary>
        /// 处理小料
        /// </summary>
        public void ProcSmall()
        {
            // pp times the whole call for ProcTime. Each patch gets its own timer, while
            // regionTimer feeds the 01 bucket and sperationget feeds RegionTime.
            TimeCount pp = new TimeCount();
            pp.Reset();
            // Progress is printed only while a debugger is attached, so normal runs print nothing
            // here.
            if (System.Diagnostics.Debugger.IsAttached) Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ":rowIndex:" + RowIndex + "处理开始");

            TimeCount regionTimer = new TimeCount();
            regionTimer.Reset();
            TimeCount sperationget = new TimeCount();
            sperationget.Reset();

            ReduceRegion = null;
            if (CurrProduct.GetPos((int)Pos).IsReduceSave)
            {
                ReduceRegion = new HRegion();
                ReduceRegion.GenEmptyRegion();
            }

            // All inputs must be present: at least one patch, a wafer title, a product, at least
            // one image and at least one fine-location model. If any is missing, nothing is
            // processed, ProcDone is left as it was and only an error is logged. ProcTime is still
            // set.
            if (SmallInfos.Count > 0 && WaferTitle != "" && CurrProduct != null && Imgs != null && Imgs.Count > 0 && hModels != null && hModels.Count > 0)
            {
                for (int ii = 0; ii < SmallInfos.Count; ii++)
                {
                    SmallInfo small = SmallInfos[ii];
                    // A patch already flagged IsRepeat is skipped entirely. The flag is also set
                    // below when the reference channel fails to match or a region check throws.
                    if (small.IsRepeat)
                    {
                        continue;
                    }
                    TimeCount current = new TimeCount();
                    current.Reset();
                    // regionTimer restarts for each patch, so the 01 bucket counts only this
                    // patch's work since the restart.
                    regionTimer = new TimeCount();
                    regionTimer.Reset();
                    // regionid counts the checks run on this patch. Each check pre-increments it,
                    // so the first check passes 1, and AddDefectData gives that check's level
                    // entry the id 2.
                    int regionid = 0;

                    #region 二次定位参数
                    // _Row and _Column are the rough position shifted by the position's rectangle
                    // offset. Together with the wafer size they are handed to every FindBlobDefect
                    // call.
                    double _Row = small.Row + CurrProduct.GetPos((int)Pos).RectOffRow;
                    double _Column = small.Column + CurrProduct.GetPos((int)Pos).RectOffCol;
                    int waferWidth = CurrProduct.GetPos((int)Pos).WaferWidth;
                    int waferHeight = CurrProduct.GetPos((int)Pos).WaferHeight;

                    // These hold one fine-match pose per model channel, indexed by k. They are
                    // read wherever a region is placed by the whole-patch transform and by the
                    // measure check.
                    HTuple MatchRows = new HTuple();
                    HTuple MatchColumns = new HTuple();
                    HTuple MatchAngle = new HTuple();
                    HTuple MatchFound = new HTuple();
                    // Chip match results, indexed [channel][chip]. A row of 0 marks a failed chip
                    // match.
                    List<List<double>> MatchChipRows = new List<List<double>>();
                    List<List<double>> MatchChipCols = new List<List<double>>();
                    List<List<double>> MatchChipAngles = new List<List<double>>();
                    List<List<double>> MatchChipScores = new List<List<double>>();
                    // Only model channels are matched: every channel when mul_model_channel is
                    // set, otherwise channel 0 alone. For example, with ChannelCount 3 and
                    // mul_model_channel false, each patch gets one shape search.
                    int channelCount = CurrProduct.GetPos((int)Pos).mul_model_channel ? CurrProduct.GetPos((int)Pos).ChannelCount : 1;
                    // The search area is a rotated rectangle at the offset rough position with the
                    // rough angle, and it replaces the empty region. GenRectangle2 takes
                    // half-lengths, so WaferWidth 200 and ModelZoomSize 1.5 give a rectangle 600
                    // pixels long along its angle.
                    HRegion CheckRegion = new HRegion();
                    CheckRegion.GenEmptyRegion();
                    CheckRegion.GenRectangle2(small.Row + CurrProduct.GetPos((int)Pos).RectOffRow, small.Column + CurrProduct.GetPos((int)Pos).RectOffCol, small.Angle,
                        CurrProduct.GetPos((int)Pos).WaferWidth * CurrProduct.GetPos((int)Pos).ModelZoomSize, CurrProduct.GetPos((int)Pos).WaferHeight * CurrProduct.GetPos((int)Pos).ModelZoomSize);
                    // These keep the pose of the first channel that matched, and channels that are
                    // disabled or miss (other than the reference channel) borrow it. A row of 0
                    // means no channel has matched yet, so any channel before the first success
                    // gets 0.
                    double MatchRow = 0;
                    double MatchCol = 0;
                    double MatchAng = 0;
                    for (int k = 0; k < channelCount; k++)
                    {
                        HTuple matchrows = new HTuple();
                        HTuple matchcols = new HTuple();
                        HTuple matchangles = new HTuple();
                        HTuple matchscores = new HTuple();
                        // A channel is matched only when its light model is enabled and its image
                        // is present.
                        if (CurrProduct.GetPos((int)Pos).LightModelEnables[k] && Imgs[k] != null)
                        {
                            MatchInfo MI = CurrProduct.GetPos((int)Pos).FineMatchs[k];
                            HImage ImgAdaptive = null;
                            // The fine-match settings choose between the raw image and one of the
                            // channel's space images. Either way the domain is cut to the search
                            // rectangle, producing a new image that is disposed after matching.
                            if (MI.imgspace == ImageSpace.原始)
                            {
                                ImgAdaptive = Imgs[k].ReduceDomain(CheckRegion);
                            }
                            else
                            {
                                ImgAdaptive = SpaceImgs[k][(int)MI.imgspace - 1].ReduceDomain(CheckRegion);
                            }
                            // With onlyRough configured, the patch's rough pose and score are
                            // taken as the fine match and no shape search runs.
                            if (AppCfg.Cfg.onlyRough)
                            {
                                matchrows.Append(small.Row);
                                matchcols.Append(small.Column);
                                matchangles.Append(small.Angle);
                                matchscores.Append(small.Score);
                            }
                            else
                            {
                                // Angles in the settings are in degrees and are converted to
                                // radians, with the extent being end minus start. The minimum
                                // score is a percentage. Start -10, end 10 and minScore 70 search
                                // from -0.1745 rad over 0.349 rad with score 0.7, returning at
                                // most one match refined by least squares.
                                ImgAdaptive.FindShapeModel(hModels[k], new HTuple(MI.angleStart).TupleRad(), new HTuple(MI.angleEnd - MI.angleStart).TupleRad(),
                                    MI.minScore / 100.0, 1, MI.overLap, "least_squares_very_high", MI.numLevels, MI.greediness, out matchrows, out matchcols, out matchangles, out matchscores);

                            }
                            // Only the first match is used, and its pose becomes this channel's
                            // result.
                            if (matchrows.TupleLength() > 0)
                            {
                                MatchRows[k] = matchrows[0];
                                MatchColumns[k] = matchcols[0];
                                MatchAngle[k] = matchangles[0];
                                MatchFound[k] = 1;
                                if (MatchRow == 0)
                                {
                                    MatchRow = matchrows[0];
                                    MatchCol = matchcols[0];
                                    MatchAng = matchangles[0];
                                }
                            }
                            else
                            {
                                MatchFound[k] = 0;
                                // model_channel is one-based, so a miss at index model_channel - 1
                                // means the reference channel failed. The patch is then marked
                                // IsRepeat and matching stops for it, skipping the remaining
                                // channels and this channel's contour display.
                                if (k == CurrProduct.GetPos((int)Pos).model_channel - 1)
                                {
                                    small.IsRepeat = true;
                                    ImgAdaptive.Dispose();
                                    break;
                                }
                                // A non-reference channel that misses borrows the first successful
                                // pose, so later placement still has a pose for it.
                                MatchRows[k] = MatchRow;
                                MatchColumns[k] = MatchCol;
                                MatchAngle[k] = MatchAng;
                            }
                            ImgAdaptive.Dispose();
                            ImgAdaptive = null;
                        }
                        else
                        {
                            MatchRows[k] = MatchRow;
                            MatchColumns[k] = MatchCol;
                            MatchAngle[k] = MatchAng;
                        }

                        // In showMode each channel visited appends one entry to hMatchContours, so
                        // the list stays indexed by channel unless matching stopped early.
                        if (AppCfg.Cfg.showMode)
                        {
                            // ModelContours is replaced in the constructor when the product folder
                            // exists, and stays null when neither it nor the parameter file has
                            // contours. Entries for contour files that are missing stay null.
                            if (ModelContours != null && ModelContours[k] != null && CurrProduct.GetPos((int)Pos).LightModelEnables[k] && (int)MatchFound[k] == 1)
                            {
                                HXLDCont MC = ModelContours[k];
                                HHomMat2D ModelTrans = new HHomMat2D();
                                // The rigid transform carries the model's reference pose onto the
                                // found pose, which moves the stored contour onto the patch.
                                ModelTrans.VectorAngleToRigid(CurrProduct.GetPos((int)Pos).ModelRows[k], CurrProduct.GetPos((int)Pos).ModelCols[k], CurrProduct.GetPos((int)Pos).ModelAngles[k],
                                    MatchRows[k], MatchColumns[k], MatchAngle[k]);
                                small.hMatchContours.Add(MC.AffineTransContourXld(ModelTrans));
                            }
                            else
                            {
                                small.hMatchContours.Add(null);
                            }
                        }
                    }
                    // The search rectangle is needed only during fine matching.
                    CheckRegion.Dispose();
                    CheckRegion = null;

                    #endregion
                    try
                    {
                        // continue jumps to the next patch, so a patch whose fine match failed
                        // gets no SortDefectLevel call and no ProcTime.
                        if (small.IsRepeat)
                        {
                            continue;
                        }

                        // Chip matching runs only when chip regions are loaded for every channel.
                        // In that case MatchChipRows gains one list per channel, so it is indexed
                        // by channel.
                        if (hMulChipRegions != null && hMulChipRegions.Count == CurrProduct.GetPos((int)Pos).ChannelCount)
                        {
                            // These keep the last chip pose found, and each success also appends
                            // to the per-channel lists.
                            double currCMatchRow = 0;
                            double currCMatchCol = 0;
                            double currCMatchAngle = 0;
                            for (int m = 0; m < CurrProduct.GetPos((int)Pos).ChannelCount; m++)
                            {
                                // A list is added for every channel, matched or not, so
                                // MatchChipRows[m] belongs to channel m.
                                MatchChipRows.Add(new List<double>());
                                MatchChipCols.Add(new List<double>());
                                MatchChipAngles.Add(new List<double>());
                                // Chips are searched only on enabled channels that have configured
                                // chip regions.
                                if (CurrProduct.GetPos((int)Pos).LightModelEnables[m] && CurrProduct.GetPos((int)Pos).MulChipRegions[m] != null && CurrProduct.GetPos((int)Pos).MulChipRegions[m].Count > 0)
                                {
                                    HRegion _chipregion = new HRegion();
                                    _chipregion.GenEmptyRegion();
                                    for (int j = 0; j < CurrProduct.GetPos((int)Pos).MulChipRegions[m].Count; j++)
                                    {
                                        ChipRegionInfo ChipRegion = CurrProduct.GetPos((int)Pos).MulChipRegions[m][j];
                                        // Only the first ChipCount chips that have a loaded search
                                        // region are matched. The others add no entry to the chip
                                        // lists.
                                        if (j < CurrProduct.GetPos((int)Pos).ChipCount && hMulChipRegions[m][j] != null)
                                        {
                                            //模板匹配
                                            HHomMat2D hChipTransMat2D = new HHomMat2D();
                                            // The chip's search region is stored in model
                                            // coordinates, so it is moved by the same rigid
                                            // transform that maps this channel's model pose onto
                                            // its fine-match pose.
                                            hChipTransMat2D.VectorAngleToRigid(CurrProduct.GetPos((int)Pos).ModelRows[m], CurrProduct.GetPos((int)Pos).ModelCols[m], CurrProduct.GetPos((int)Pos).ModelAngles[m],
                                                MatchRows[m], MatchColumns[m], MatchAngle[m]);
                                            HRegion chipRegionT = hMulChipRegions[m][j].AffineTransRegion(hChipTransMat2D, "nearest_neighbor");
                                            HTuple matchrows = new HTuple();
                                            HTuple matchcols = new HTuple();
                                            HTuple matchangles = new HTuple();
                                            HTuple matchscores = new HTuple();

                                            if (Imgs[m] != null)
                                            {
                                                // Chip matching uses its own per-channel settings,
                                                // with degrees and percent as in the fine match.
                                                MatchInfo MI = CurrProduct.GetPos((int)Pos).ChipMatchs[m];
                                                HImage ImgAdaptive = null;
                                                if (MI.imgspace == ImageSpace.原始)
                                                {
                                                    ImgAdaptive = Imgs[m].ReduceDomain(chipRegionT);
                                                }
                                                else
                                                {
                                                    // When chipspace lists an image space for this chip,
                                                    // it overrides the channel's image space for that
                                                    // chip. Otherwise the channel setting applies.
                                                    if (MI.chipspace.Count > j)
                                                    {
                                                        ImgAdaptive = SpaceImgs[m][(int)MI.chipspace[j] - 1].ReduceDomain(chipRegionT);
                                                    }
                                                    else
                                                    {
                                                        ImgAdaptive = SpaceImgs[m][(int)MI.imgspace - 1].ReduceDomain(chipRegionT);
                                                    }
                                                }
                                                ImgAdaptive.FindShapeModel(hChipModels[m][j], new HTuple(MI.angleStart).TupleRad(), new HTuple(MI.angleEnd - MI.angleStart).TupleRad(),
                                                    MI.minScore / 100.0, 1, MI.overLap, "least_squares_very_high", MI.numLevels, MI.greediness, out matchrows, out matchcols, out matchangles, out matchscores);
                                                // On failure, 0 goes into all three lists, so every
                                                // chip that was searched still takes one position in
                                                // them.
                                                if (matchrows.TupleLength() > 0)
                                                {
                                                    currCMatchRow = matchrows[0];
                                                    currCMatchCol = matchcols[0];
                                                    currCMatchAngle = matchangles[0];
                                                    MatchChipRows[m].Add(currCMatchRow);
                                                    MatchChipCols[m].Add(currCMatchCol);
                                                    MatchChipAngles[m].Add(currCMatchAngle);
                                                    if (AppCfg.Cfg.showMode)
                                                    {
                                                        if (hChipModels[m][j] != null)
                                                        {
                                                            // The model contours are relative to the model's
                                                            // reference point, so they are moved from the origin
                                                            // at angle 0 to the found chip pose.
                                                            HXLDCont MC = hChipModels[m][j].GetShapeModelContours(1);
                                                            HHomMat2D ModelTrans = new HHomMat2D();
                                                            ModelTrans.VectorAngleToRigid(0, 0, 0,
                                                                matchrows[0], matchcols[0], matchangles[0]);
                                                            small.hChipMatchContours.Add(MC.AffineTransContourXld(ModelTrans));
                                                        }
                                                        else
                                                        {
                                                            small.hChipMatchContours.Add(null);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    MatchChipRows[m].Add(0);
                                                    MatchChipCols[m].Add(0);
                                                    MatchChipAngles[m].Add(0);
                                                }
                                                ImgAdaptive.Dispose();
                                                ImgAdaptive = null;
                                            }
                                            else
                                            {
                                                MatchChipRows[m].Add(0);
                                                MatchChipCols[m].Add(0);
                                                MatchChipAngles[m].Add(0);
                                            }
                                            // The moved search region is disposed once per chip,
                                            // whether or not an image was searched.
                                            chipRegionT.Dispose();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A chip matching error is logged, and the patch goes on to the region
                        // checks with whatever chip results were stored. Where chip entries are
                        // missing, regions use the whole-patch transform.
                        Console.WriteLine(ex.ToString());
                        AppLog.Error(ex.ToString());
                    }



                    try
                    {
                        if (small.IsRepeat)
                        {
                            continue;
                        }

                        // Region checks need a loaded region list for every channel. Otherwise the
                        // patch gets no per-channel results at all.
                        if (hMulRegions != null && hMulRegions.Count == CurrProduct.GetPos((int)Pos).ChannelCount)
                        {
                            HRegion defectRegion = null;
                            HHomMat2D defectHomMat2D = null;
                            bool IsFindDefect = false;

                            // Split always returns at least one part, so fileName[0] exists even
                            // when the title has no underscore.
                            string[] fileName = WaferTitle.Split('_');

                            string savePath = AppCfg.Cfg.save_path + "\\" + fileName[0] + "\\";
                            // Every channel, enabled or not, appends one entry to ChannelResult,
                            // RegionTrans, RegionTransEro, RegionResult, PreFlaws and FileNames,
                            // so all of them are indexed by channel k. Because these are appends,
                            // running ProcSmall twice on the same patch adds a second set.
                            for (int k = 0; k < CurrProduct.GetPos((int)Pos).ChannelCount; k++)
                            {
                                // Maps region index j to that region's per-check lists of
                                // pre-flaws.
                                Dictionary<int, List<List<PreFlawInfo>>> PreFlaws = new Dictionary<int, List<List<PreFlawInfo>>>();

                                small.ChannelResult.Add(0);
                                small.RegionTrans.Add(new List<HRegion>());
                                small.RegionTransEro.Add(new List<HRegion>());
                                small.RegionResult.Add(new Dictionary<int, List<bool>>());

                                // Checks run only on an enabled channel with configured regions.
                                // Other channels keep ChannelResult 0 and empty region lists.
                                if (CurrProduct.GetPos((int)Pos).LightModelEnables[k] && CurrProduct.GetPos((int)Pos).MulRegions[k] != null && CurrProduct.GetPos((int)Pos).MulRegions[k].Count > 0)
                                {
                                    HRegion TransRegionMap = new HRegion();
                                    TransRegionMap.GenEmptyRegion();
                                    // A sliding window of placed-region lists for the last two
                                    // regions placed. This makes MulTransRegionMaps[0] the
                                    // previous region when the pseudo-line check links two
                                    // regions.
                                    List<List<HRegion>> MulTransRegionMaps = new List<List<HRegion>>();
                                    for (int j = 0; j < CurrProduct.GetPos((int)Pos).MulRegions[k].Count; j++)
                                    {
                                        // pfs gathers one pre-flaw list per check in a fixed
                                        // order. In showMode that is nine lists per enabled
                                        // region; otherwise only the two blob checks at the end
                                        // add theirs.
                                        List<List<PreFlawInfo>> pfs = new List<List<PreFlawInfo>>();
                                        sperationget.Reset();
                                        // RegionResult[k] is keyed by region index and gets one
                                        // boolean per reporting check, with true meaning pass.
                                        // RegionTransEro[k] gets a null slot at index j for
                                        // AddDefectData to fill.
                                        small.RegionResult[k].Add(j, new List<bool>());
                                        small.RegionTransEro[k].Add(null);
                                        RegionInfo region = CurrProduct.GetPos((int)Pos).MulRegions[k][j];
                                        // A region is processed only when its shape was loaded and
                                        // it is enabled. In showMode a skipped region still adds a
                                        // null to RegionTrans[k], so that list stays indexed by
                                        // region.
                                        if (hMulRegions[k][j] != null && region.enabled)
                                        {
                                            //获取最大区域的需要用到的通道变换信息
                                            List<int> transLst = GetTransLst(region);
                                            // GetTransLst returns one slot per channel, so this
                                            // list is empty only for a position with no channels.
                                            if (transLst.Count == 0)
                                            {
                                                continue;
                                            }

                                            // In single-model mode only channel 0 was matched, so
                                            // a single slot pointing at channel 0 replaces the
                                            // list, and every check reads its region from slot 0.
                                            if (channelCount == 1)
                                            {
                                                transLst.Clear();
                                                transLst.Add(0);
                                            }

                                            HRegion hregionTrans = null;
                                            List<HRegion> hregionTransLst = new List<HRegion>();
                                            List<double> hRegionTranAngles = new List<double>();
                                            List<OffsetData> offsetDatas = new List<OffsetData>();

                                            // Slot i stands for model channel i. Placeholders are
                                            // added first so that index i is valid even when the
                                            // slot is skipped, with offsetDatas defaulting to a
                                            // pass.
                                            for (int i = 0; i < transLst.Count; i++)
                                            {
                                                hregionTransLst.Add(null);
                                                hRegionTranAngles.Add(0);
                                                offsetDatas.Add(new OffsetData(true, 0, 0));
                                                if (transLst[i] == -1)
                                                {
                                                    continue;
                                                }


                                                double chipAngleT = 0;
                                                HHomMat2D _hChipTransMat2D = new HHomMat2D();
                                                HHomMat2D _hChipTransMat2D1 = new HHomMat2D();
                                                HHomMat2D _hChipTransMat2D2 = new HHomMat2D();
                                                // ChipMatchIndex is one-based. With ChipCount 3, the
                                                // clamp maps index 0 to chip 0 and index 5 to chip
                                                // 2.
                                                int chidx = region.ChipMatchIndex - 1;
                                                // chidx is clamped to the chips 0..ChipCount-1.
                                                chidx = chidx >= CurrProduct.GetPos((int)Pos).ChipCount ? CurrProduct.GetPos((int)Pos).ChipCount - 1 : chidx;
                                                chidx = chidx < 0 ? 0 : chidx;
                                                double chipModelRow = 0;
                                                double chipModelCol = 0;
                                                double chipModelAngle = 0;
                                                // MatchChipRows[i] holds channel i's chip matches,
                                                // none if it failed the guard or chip matching did
                                                // not run. A missing entry or a row of exactly 0 is
                                                // the marker for a failed or skipped chip match, and
                                                // that case falls through to the whole-patch
                                                // transform below.
                                                bool chipFound = region.ChipMacth && i < MatchChipRows.Count && chidx < MatchChipRows[i].Count && MatchChipRows[i][chidx] != 0;
                                                if (chipFound)
                                                {

                                                    // The chip model pose comes from the product's chip
                                                    // settings for this slot's channel.
                                                    chipModelRow = CurrProduct.GetPos((int)Pos).MulChipRegions[transLst[i]][chidx].ModelRow;
                                                    chipModelCol = CurrProduct.GetPos((int)Pos).MulChipRegions[transLst[i]][chidx].ModelCol;
                                                    chipModelAngle = CurrProduct.GetPos((int)Pos).MulChipRegions[transLst[i]][chidx].ModelAngle;

                                                    // On the chip path the region follows the matched
                                                    // chip, and chipAngleT is the chip's rotation away
                                                    // from its model angle.
                                                    _hChipTransMat2D.VectorAngleToRigid(chipModelRow, chipModelCol, chipModelAngle,
                                                    MatchChipRows[i][chidx], MatchChipCols[i][chidx], MatchChipAngles[i][chidx]);
                                                    _hChipTransMat2D1 = _hChipTransMat2D;
                                                    chipAngleT = MatchChipAngles[i][chidx] - chipModelAngle;
                                                }
                                                else
                                                {
                                                    // On the whole-patch path the region model pose maps
                                                    // onto this slot's fine match, plus the region's own
                                                    // offsets and channel k's corrections; OffsetAngle
                                                    // is divided by 1000 before it is added. chipAngleT
                                                    // is again the rotation away from the model angle.
                                                    _hChipTransMat2D2.VectorAngleToRigid(CurrProduct.GetPos((int)Pos).RegionModelRows[transLst[i]], CurrProduct.GetPos((int)Pos).RegionModelCols[transLst[i]],
                                                    CurrProduct.GetPos((int)Pos).RegionModelAngles[transLst[i]], MatchRows[i] + CurrProduct.GetPos((int)Pos).MulRegions[k][j].OffsetRow + RowOffset[k],
                                                    MatchColumns[i] + CurrProduct.GetPos((int)Pos).MulRegions[k][j].OffsetCol + ColOffset[k],
                                                    MatchAngle[i] + CurrProduct.GetPos((int)Pos).MulRegions[k][j].OffsetAngle / 1000 + AngleOffset[k]);
                                                    _hChipTransMat2D1 = _hChipTransMat2D2;
                                                    chipAngleT = MatchAngle[i] + CurrProduct.GetPos((int)Pos).MulRegions[k][j].OffsetAngle / 1000 + AngleOffset[k] - CurrProduct.GetPos((int)Pos).RegionModelAngles[transLst[i]];
                                                }
                                                // The offset check is evaluated only for the slot of
                                                // its model channel, or slot 0 in single-model mode,
                                                // and its result is stored there.
                                                if (region.offsetDefect.enabled && (CurrProduct.GetPos((int)Pos).mul_model_channel ? region.offsetDefect.modelChannel - 1 : 0) == transLst[i])
                                                {
                                                    //执行偏移量检测
                                                    OffsetData _oftdata = new OffsetData(true, 0, 0);
                                                    HHomMat2D chiptransmat = new HHomMat2D();
                                                    chiptransmat = _hChipTransMat2D1;
                                                    if (chipFound)
                                                    {
                                                        // With a chip match, the chip model point is mapped
                                                        // once by the chip transform and once by the
                                                        // whole-patch transform. The gap between the two
                                                        // landing points and between the two rotations shows
                                                        // how far the chip sits from where the patch pose
                                                        // expects it.
                                                        HHomMat2D ModelTrans = new HHomMat2D();
                                                        ModelTrans.VectorAngleToRigid(CurrProduct.GetPos((int)Pos).RegionModelRows[transLst[i]], CurrProduct.GetPos((int)Pos).RegionModelCols[transLst[i]],
                                                        CurrProduct.GetPos((int)Pos).RegionModelAngles[transLst[i]], MatchRows[i] + CurrProduct.GetPos((int)Pos).MulRegions[k][j].OffsetRow + RowOffset[k],
                                                        MatchColumns[i] + CurrProduct.GetPos((int)Pos).MulRegions[k][j].OffsetCol + ColOffset[k],
                                                        MatchAngle[i] + CurrProduct.GetPos((int)Pos).MulRegions[k][j].OffsetAngle / 1000 + AngleOffset[k]);
                                                        double rowAdjustmentsPattern = _hChipTransMat2D.AffineTransPoint2d(chipModelRow, chipModelCol, out double colAdjustmentsPattern);
                                                        double rowAdjustments = ModelTrans.AffineTransPoint2d(chipModelRow, chipModelCol, out double colAdjustments);
                                                        // The second output of HomMat2dToAffinePar is the
                                                        // rotation angle, so angOffset is the difference
                                                        // between the two transforms' rotations, in radians.
                                                        _hChipTransMat2D.HomMat2dToAffinePar(out double _, out double alphaAdjustmentPattern, out double _, out double _, out double _);
                                                        ModelTrans.HomMat2dToAffinePar(out double _, out double alphaAdjustments, out double _, out double _, out double _);
                                                        double rowOffset = colAdjustments - colAdjustmentsPattern;
                                                        double colOffset = rowAdjustments - rowAdjustmentsPattern;
                                                        double angOffset = alphaAdjustments - alphaAdjustmentPattern;

                                                        OffsetDetectInfo offdef = region.offsetDefect;
                                                        // Dist is the Euclidean gap, for example 5 pixels
                                                        // for differences of 3 and 4. Angle converts radians
                                                        // to degrees, so 0.01 rad gives about 0.573.
                                                        double Dist = Math.Sqrt(rowOffset * rowOffset + colOffset * colOffset);
                                                        double Angle = (double)((angOffset) / 3.1416 * 180.0);
                                                        _oftdata.chipMatched = true;
                                                        _oftdata.Dist = Dist;
                                                        _oftdata.Angle = Angle;
                                                        // A result outside either allowed band fails the
                                                        // offset check; values exactly on a bound pass.
                                                        if ((Dist > offdef.maxDist) || (Dist < offdef.minDist) || (Angle > offdef.maxAngle) || (Angle < offdef.minAngle))
                                                        {
                                                            _oftdata.bRet = false;
                                                        }

                                                    }
                                                    else
                                                    {
                                                        // Without a chip match the offset check fails and
                                                        // records chipMatched false, which later switches
                                                        // the reported class to noMatchId.
                                                        _oftdata.bRet = false;
                                                        _oftdata.chipMatched = false;
                                                    }
                                                    offsetDatas[i] = _oftdata;
                                                }
                                                // Each channel's region is placed with its own
                                                // transform and stored at index i. The checks below
                                                // then index hregionTransLst by modelChannel-1, the
                                                // channels that GetTransLst marked for them.
                                                hregionTrans = hMulRegions[k][j].AffineTransRegion(_hChipTransMat2D1, "nearest_neighbor");
                                                hregionTransLst[i] = hregionTrans;
                                                hRegionTranAngles[i] = chipAngleT;
                                                _hChipTransMat2D1 = null;

                                            }
                                            // In showMode only the first placed region among the
                                            // slots is kept for display.
                                            if (AppCfg.Cfg.showMode)
                                            {
                                                for (int i = 0; i < hregionTransLst.Count; i++)
                                                {
                                                    if (hregionTransLst[i] != null)
                                                    {
                                                        small.RegionTrans[k].Add(hregionTransLst[i].Clone());
                                                        break;
                                                    }
                                                }
                                            }
                                            MulTransRegionMaps.Add(hregionTransLst);

                                            // At most two lists are kept: when a third is added,
                                            // the oldest is disposed and removed. Placing regions
                                            // 0, 1 and 2 leaves the window holding regions 1 and
                                            // 2.
                                            if (MulTransRegionMaps.Count > 2)
                                            {
                                                for (int i = 0; i < MulTransRegionMaps[0].Count; i++)
                                                {
                                                    MulTransRegionMaps[0][i]?.Dispose();
                                                    MulTransRegionMaps[0][i] = null;
                                                }
                                                MulTransRegionMaps.RemoveAt(0);
                                            }
                                            // Time since the last reset goes into the 01 bucket.
                                            // regionTimer is reset again after the blob checks of
                                            // each region, so this mostly covers placement.
                                            OperaterTime["01、切割转换区域"] += regionTimer.GetTime();
                                            regionTimer.Reset();
                                            #region 黑点
                                            // Black-dot check, algorithm index 2. GetDefectCheck
                                            // returns a new region and a new image, plus a
                                            // transform when it built a cropped merge image.
                                            // Results are mapped back with that transform before
                                            // they are recorded, and the new region and image are
                                            // disposed afterwards.
                                            ThreDefectInfo heidianinfo = CurrProduct.GetPos((int)Pos).MulRegions[k][j].HeiDianDefect;
                                            List<PreFlawInfo> pf = new List<PreFlawInfo>();
                                            if (heidianinfo.enabled)
                                            {
                                                GetDefectCheck(heidianinfo, hregionTransLst, k, out defectRegion, out defectHomMat2D, out HImage imgCheck);
                                                IsFindDefect = _TDefect.FindBlobDefectByThre(heidianinfo, defectRegion, imgCheck, out DefectData data);
                                                if (defectHomMat2D != null)
                                                {
                                                    TransDefectData(data, defectHomMat2D);
                                                }

                                                // In showMode, AddDefectData appends the result's
                                                // pre-flaws into pf. pf is then replaced by the
                                                // result's own list, and that list is what pfs
                                                // receives.
                                                AddDefectData(ref small, 2, pf, defectRegion, k, j, ++regionid, heidianinfo, data);
                                                pf = data.preFlawInfos;
                                                imgCheck?.Dispose();
                                                defectRegion?.Dispose();
                                            }
                                            else
                                            {
                                                // A disabled check still records a pass in showMode,
                                                // so the region keeps one result per check.
                                                if (AppCfg.Cfg.showMode)
                                                    small.RegionResult[k][j].Add(true);
                                            }

                                            if (AppCfg.Cfg.showMode)
                                                pfs.Add(pf);

                                            #endregion

                                            #region 白 点
                                            // White-point check, algorithm index 3. It follows the
                                            // same steps as the black-dot check but goes through
                                            // FindBlobDefectByDyn with DynDefectInfo settings.
                                            DynDefectInfo heixianinfo = CurrProduct.GetPos((int)Pos).MulRegions[k][j].HeiXianDefect;
                                            List<PreFlawInfo> pf1 = new List<PreFlawInfo>();
                                            if (heixianinfo.enabled)
                                            {
                                                GetDefectCheck(heixianinfo, hregionTransLst, k, out defectRegion, out defectHomMat2D, out HImage imgCheck);
                                                IsFindDefect = _TDefect.FindBlobDefectByDyn(heixianinfo, defectRegion, imgCheck, out DefectData data);
                                                if (defectHomMat2D != null)
                                                {
                                                    TransDefectData(data, defectHomMat2D);
                                                }

                                                AddDefectData(ref small, 3, pf1, defectRegion, k, j, ++regionid, heixianinfo, data);
                                                pf1 = data.preFlawInfos;
                                                imgCheck?.Dispose();
                                                defectRegion?.Dispose();
                                            }
                                            else
                                            {
                                                if (AppCfg.Cfg.showMode)
                                                    small.RegionResult[k][j].Add(true);
                                            }

                                            if (AppCfg.Cfg.showMode)
                                                pfs.Add(pf1);


                                            #endregion

                                            #region 频闪二值化
                                            // Measure check, algorithm index 4. GetDefectCheck
                                            // gives the whole-patch pose rather than a placed
                                            // region, and the unplaced region is cloned so that
                                            // FindMeasureDefect can place it itself. The image is
                                            // one of Imgs or SpaceImgs, not a new object, so it is
                                            // not disposed here. When this check is disabled it
                                            // adds no showMode result.
                                            MeasureInfo flashthrevalue = CurrProduct.GetPos((int)Pos).MulRegions[k][j].MeasureDefect;
                                            List<PreFlawInfo> pflash = new List<PreFlawInfo>();
                                            if (flashthrevalue.enabled)
                                            {
                                                GetDefectCheck(flashthrevalue, MatchRows, MatchColumns, MatchAngle, k, j, hregionTransLst, out TransInfo trans, out HImage imgCheck);
                                                HRegion hRegionTemp = hMulRegions[k][j].Clone();
                                                IsFindDefect = _TDefect.FindMeasureDefect(trans, flashthrevalue, hRegionTemp, imgCheck, out DefectData codedata);
                                                AddDefectData(ref small, 4, pflash, codedata.TransRegion, k, j, ++regionid, flashthrevalue, codedata);
                                                pflash = codedata.preFlawInfos;

                                            }
                                            if (AppCfg.Cfg.showMode)
                                                pfs.Add(pflash);

                                            #endregion

                                            #region 文字识别
                                            {
                                                // Lines check, algorithm index 5. It reads the
                                                // shared image directly, so nothing is disposed
                                                // here. Its region is the placed one at the check's
                                                // model channel slot, and it needs MLPhandle to be
                                                // loaded.
                                                LinesDetectInfo detectline = CurrProduct.GetPos((int)Pos).MulRegions[k][j].LinesDefect;
                                                List<PreFlawInfo> pfLines = new List<PreFlawInfo>();
                                                if (detectline.enabled)
                                                {
                                                    HImage imgCheck = null;
                                                    if (detectline.imgSpace == ImageSpace.原始)
                                                    {
                                                        imgCheck = Imgs[detectline.imgchannel - 1];
                                                    }
                                                    else
                                                    {
                                                        imgCheck = SpaceImgs[detectline.imgchannel - 1][(int)detectline.imgSpace - 1];
                                                    }
                                                    IsFindDefect = _TDefect.FindLineDefect(imgCheck, detectline, MLPhandle.Clone(), hregionTransLst[CurrProduct.GetPos((int)Pos).mul_model_channel ? detectline.modelChannel - 1 : 0], out DefectData data);
                                                    AddDefectData(ref small, 5, new List<PreFlawInfo>(), hregionTransLst[CurrProduct.GetPos((int)Pos).mul_model_channel ? detectline.modelChannel - 1 : 0], k, j, ++regionid, detectline, data);
                                                    pfLines = data.preFlawInfos;
                                                }
                                                if (AppCfg.Cfg.showMode)
                                                    pfs.Add(pfLines);
                                            }
                                            #endregion

                                            #region AI模型
                                            // AI export. The placed region at the model channel
                                            // slot is split into connected parts, and each part's
                                            // four corner points (X as column, Y as row) go to
                                            // small.Defects with the placement angle, marked
                                            // NeedAI. A region of three parts adds three entries.
                                            // No pass or fail is recorded here.
                                            AiDetectInfo detectAi = CurrProduct.GetPos((int)Pos).MulRegions[k][j].AiDefect;
                                            List<PreFlawInfo> pfAis = new List<PreFlawInfo>();
                                            if (detectAi.enabled)
                                            {
                                                int ch;
                                                if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                                {
                                                    ch = detectAi.modelChannel - 1;
                                                }
                                                else
                                                {
                                                    ch = 0;
                                                }
                                                HRegion AiTrans = hregionTransLst[ch];
                                                HRegion AreaRegion = AiTrans.Connection();
                                                double regAngle = hRegionTranAngles[ch];
                                                // SelectObj is one-based, hence m + 1.
                                                for (int m = 0; m < AreaRegion.CountObj(); m++)
                                                {
                                                    HRegion areaRegion = AreaRegion.SelectObj(m + 1);
                                                    ImgProcUtil.GetRect2Point(areaRegion, out HTuple Rows, out HTuple Cols);
                                                    RegionDetectResult Info = new RegionDetectResult()
                                                    {
                                                        Enabled = true,
                                                        NeedAI = true,
                                                        Point1 = new HPoint() { X = Cols[0].D, Y = Rows[0].D },
                                                        Point2 = new HPoint() { X = Cols[1].D, Y = Rows[1].D },
                                                        Point3 = new HPoint() { X = Cols[2].D, Y = Rows[2].D },
                                                        Point4 = new HPoint() { X = Cols[3].D, Y = Rows[3].D },
                                                        Angle = regAngle,
                                                        ModelID = region.AiDefect.modelID,
                                                        DefectID = region.AiDefect.defectID,
                                                        ChannelIDs = region.AiDefect.LightID
                                                    };
                                                    small.Defects.Add(Info);
                                                    areaRegion?.Dispose();

                                                }

                                                if (AppCfg.Cfg.showMode)
                                                {
                                                    if (AiTrans != null)
                                                    {
                                                        // In showMode this overwrites the region's display
                                                        // entry with the AI region.
                                                        small.RegionTrans[k][j] = AiTrans.Clone();
                                                        PreFlawInfo AIInfo = new PreFlawInfo();

                                                        AIInfo.desc = "AI预处理结果";
                                                        AIInfo.hRegion = AiTrans.Union1();
                                                        AIInfo.CalFeatures();
                                                        pfAis.Add(AIInfo);
                                                    }
                                                }
                                                AreaRegion?.Dispose();
                                            }
                                            if (AppCfg.Cfg.showMode)
                                                pfs.Add(pfAis);

                                            #endregion

                                            #region 伪线
                                            // Pseudo-line check, algorithm index 7.
                                            LinesDetectInfo psLinesInfo = CurrProduct.GetPos((int)Pos).MulRegions[k][j].psLinesDefect;
                                            List<PreFlawInfo> pspf = new List<PreFlawInfo>();
                                            if (psLinesInfo.enabled)
                                            {
                                                HImage imgCheck = null;
                                                HRegion defectTrans = null;
                                                HHomMat2D defectTrans2 = null;
                                                bool found = false;
                                                DefectData data = null;
                                                // Linking mode needs a previous placed region. It
                                                // passes the area centres of this region and of the
                                                // previous one, MulTransRegionMaps[0], to
                                                // FindPsstSegLineDefect, using the previous region's
                                                // own model channel to pick the slot in that list.
                                                if (psLinesInfo.connectOther && MulTransRegionMaps.Count > 1 && j >= 1)
                                                {
                                                    if (psLinesInfo.imgSpace == ImageSpace.原始)
                                                    {
                                                        imgCheck = Imgs[psLinesInfo.imgchannel - 1];
                                                    }
                                                    else
                                                    {
                                                        imgCheck = SpaceImgs[psLinesInfo.imgchannel - 1][(int)psLinesInfo.imgSpace - 1];
                                                    }
                                                    defectTrans = hregionTransLst[CurrProduct.GetPos((int)Pos).mul_model_channel ? psLinesInfo.modelChannel - 1 : 0].Clone();
                                                    RegionInfo regionpre = CurrProduct.GetPos((int)Pos).MulRegions[k][j - 1];
                                                    LinesDetectInfo psLinesInfopre = regionpre.psLinesDefect;
                                                    defectTrans.AreaCenter(out HTuple c1t1Row, out HTuple c1t1Col);
                                                    MulTransRegionMaps[0][CurrProduct.GetPos((int)Pos).mul_model_channel ? psLinesInfopre.modelChannel - 1 : 0].AreaCenter(out HTuple c1t3Row, out HTuple c1t3Col);
                                                    found = _TDefect.FindPsstSegLineDefect(imgCheck, psLinesInfo, c1t1Row.D, c1t1Col.D, c1t3Row.D, c1t3Col.D, out data);
                                                }
                                                else
                                                {
                                                    // Otherwise the region's points are checked on the
                                                    // image GetDefectCheck builds. That image is
                                                    // disposed afterwards, and in merge mode the results
                                                    // are mapped back.
                                                    GetDefectCheck(psLinesInfo, hregionTransLst, out defectTrans, out defectTrans2, out HImage img);
                                                    found = _TDefect.FindPsstPointsDefect(img, psLinesInfo, defectTrans, out data);
                                                    if (defectTrans2 != null)
                                                    {
                                                        TransDefectData(data, defectTrans2);
                                                    }
                                                    img?.Dispose();
                                                }
                                                // In showMode AddDefectData stores a clone of
                                                // defectTrans for display, so the local region can
                                                // be disposed right after.
                                                AddDefectData(ref small, 7, new List<PreFlawInfo>(), defectTrans, k, j, ++regionid, psLinesInfo, data);
                                                pspf = data.preFlawInfos;

                                                defectTrans?.Dispose();
                                            }
                                            if (AppCfg.Cfg.showMode)
                                                pfs.Add(pspf);


                                            #endregion
                                            #region 偏移量检测
                                            // Offset check, algorithm index 8. It reads the result
                                            // computed during placement rather than examining the
                                            // image again.
                                            OffsetDetectInfo offsetDetectInfo = region.offsetDefect;
                                            List<PreFlawInfo> pfoffsets = new List<PreFlawInfo>();
                                            if (offsetDetectInfo.enabled)
                                            {

                                                DefectData codedata = new DefectData();
                                                int ch = CurrProduct.GetPos((int)Pos).mul_model_channel ? offsetDetectInfo.modelChannel - 1 : 0;
                                                if (AppCfg.Cfg.showMode)
                                                {
                                                    codedata.TransRegion = hregionTransLst[ch].Clone();
                                                }
                                                // The offset result is read at the slot of its model
                                                // channel (slot 0 in single-model mode), where it was
                                                // stored.
                                                if (!offsetDatas[ch].bRet)
                                                {
                                                    // Found means the patch failed the offset bounds or
                                                    // had no chip match. In showMode the flaw text gives
                                                    // the distance and angle to two decimals, or says
                                                    // that chip location was off or failed.
                                                    codedata.Found = true;
                                                    if (AppCfg.Cfg.showMode)
                                                    {
                                                        FlawInfo flawinfo = new FlawInfo();
                                                        if (offsetDatas[ch].chipMatched)
                                                        {
                                                            flawinfo.desc = "芯片偏移 偏移距离：" + offsetDatas[ch].Dist.ToString("f2") + "偏移角度：" + offsetDatas[ch].Angle.ToString("f2");
                                                        }
                                                        else
                                                        {
                                                            flawinfo.desc = "芯片偏移 未开启芯片定位或芯片匹配失败";
                                                        }
                                                        flawinfo.hRegion = hregionTransLst[ch].Clone();
                                                        flawinfo.imgChannel = region.offsetDefect.imgchannel;
                                                        codedata.flawInfos.Add(flawinfo);
                                                        codedata.DefectRegion = flawinfo.hRegion.Union1();
                                                    }
                                                }
                                                else
                                                {
                                                    codedata.Found = false;
                                                }
                                                DefectBaseInfo defbase = offsetDetectInfo;
                                                // When the failure came from a missing chip match, a
                                                // copy of the settings with defectID noMatchId and
                                                // that id's class name is recorded instead, so such
                                                // patches report under that class.
                                                if (!offsetDatas[ch].bRet && !offsetDatas[ch].chipMatched)
                                                {
                                                    defbase = new DefectBaseInfo()
                                                    {
                                                        enabled = offsetDetectInfo.enabled,
                                                        defectID = offsetDetectInfo.noMatchId,
                                                        defectClass = CurrProduct.GetNGClassName(offsetDetectInfo.noMatchId),
                                                        modelChannel = offsetDetectInfo.modelChannel,
                                                        imgchannel = offsetDetectInfo.imgchannel,
                                                        imgSpace = offsetDetectInfo.imgSpace,
                                                        isMerge = offsetDetectInfo.isMerge,
                                                        rScale = offsetDetectInfo.rScale,
                                                        gScale = offsetDetectInfo.gScale,
                                                        bScale = offsetDetectInfo.bScale
                                                    };
                                                }
                                                AddDefectData(ref small, 8, new List<PreFlawInfo>(), hregionTransLst[ch],
                                                    k, j, ++regionid, defbase, codedata);

                                            }
                                            if (AppCfg.Cfg.showMode)
                                                pfs.Add(pfoffsets);
                                            #endregion

                                            #region 置灰步骤
                                            // Gray blob check, algorithm index 9. It runs when
                                            // enabled or when funenable is set, the same condition
                                            // GetTransLst uses when choosing its slot.
                                            List<PreFlawInfo> pfGray = new List<PreFlawInfo>();
                                            DynDefectInfo detectGray = CurrProduct.GetPos((int)Pos).MulRegions[k][j].HeiDianDefect1;
                                            if (detectGray.enabled || detectGray.funenable)
                                            {
                                                DefectData codedata = new DefectData();
                                                int ch;
                                                if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                                {
                                                    ch = detectGray.modelChannel - 1;
                                                }
                                                else
                                                {
                                                    ch = 0;
                                                }
                                                HRegion regiongray = hregionTransLst[ch];
                                                HRegion hBaseregion = regiongray;
                                                int bindex = 0;
                                                // The base region is the one whose id equals
                                                // baseRegion, and the last match wins; if none
                                                // matches, bindex stays 0. With baseRegion above 0
                                                // the unplaced loaded region serves as the base,
                                                // otherwise the placed check region itself does.
                                                for (int chidx = 0; chidx < CurrProduct.GetPos((int)Pos).MulRegions[k].Count; chidx++)
                                                {
                                                    if (CurrProduct.GetPos((int)Pos).MulRegions[k][chidx].id == detectGray.baseRegion)
                                                    {
                                                        bindex = chidx;
                                                    }
                                                }
                                                if (detectGray.baseRegion > 0)
                                                {
                                                    hBaseregion = hMulRegions[k][bindex];
                                                }
                                                else
                                                {
                                                    hBaseregion = regiongray;
                                                }

                                                // With no image on the chosen channel,
                                                // FindBlobDefect is skipped and the freshly built
                                                // codedata is recorded.
                                                if (Imgs[detectGray.imgchannel - 1] != null)
                                                {
                                                    HImage img;
                                                    if (detectGray.imgSpace == ImageSpace.原始)
                                                    {
                                                        img = Imgs[detectGray.imgchannel - 1];
                                                    }
                                                    else
                                                    {
                                                        img = SpaceImgs[detectGray.imgchannel - 1][(int)detectGray.imgSpace - 1];
                                                    }

                                                    List<HImage> spcaeImgs = null;
                                                    // The channel's space images are passed as well when
                                                    // SpaceImgs has that many channels, otherwise null.
                                                    if (SpaceImgs != null && SpaceImgs.Count >= detectGray.imgchannel) spcaeImgs = SpaceImgs[detectGray.imgchannel - 1];

                                                    // With connInspect each connected part is checked on
                                                    // its own, and the loop stops at the first part
                                                    // found defective. With four parts and a defect in
                                                    // the second, two calls run and codedata holds the
                                                    // second call's result.
                                                    if (detectGray.connInspect)
                                                    {
                                                        HRegion regionArray = regiongray.Connection();
                                                        int num = regionArray.CountObj();
                                                        for (int zz = 1; zz <= num; zz++)
                                                        {
                                                            HRegion oneRegion = regionArray.SelectObj(zz);
                                                            IsFindDefect = _TDefect.FindBlobDefect(detectGray, oneRegion, hBaseregion, img, Imgs, out codedata, spcaeImgs, _Row, _Column, waferWidth, waferHeight);
                                                            oneRegion.Dispose();
                                                            if (codedata.Found)
                                                            {
                                                                break;
                                                            }
                                                        }
                                                        regionArray.Dispose();
                                                    }
                                                    else
                                                    {
                                                        IsFindDefect = _TDefect.FindBlobDefect(detectGray, regiongray, hBaseregion, img, Imgs, out codedata, spcaeImgs, _Row, _Column, waferWidth, waferHeight);
                                                    }
                                                }

                                                AddDefectData(ref small, 9, pfGray, regiongray, k, j, ++regionid, detectGray, codedata);
                                                pfGray = codedata.preFlawInfos;
                                            }
                                            else
                                            {
                                                if (AppCfg.Cfg.showMode)
                                                    small.RegionResult[k][j].Add(true);
                                            }
                                            // Unlike the earlier checks, this list is added in
                                            // every mode.
                                            pfs.Add(pfGray);
                                            regionTimer.Reset();
                                            #endregion
                                            #region 白缺陷检测
                                            List<PreFlawInfo> pfblacksegs = new List<PreFlawInfo>();
                                            // White-defect check, algorithm index 10. Its flow
                                            // matches the gray check but uses the region's
                                            // HeiXianDefect1 settings.
                                            DynDefectInfo detectBlackSeg = CurrProduct.GetPos((int)Pos).MulRegions[k][j].HeiXianDefect1;
                                            if (detectBlackSeg.enabled || detectBlackSeg.funenable)
                                            {
                                                DefectData codedata = new DefectData();
                                                int ch;
                                                if (CurrProduct.GetPos((int)Pos).mul_model_channel)
                                                {
                                                    ch = detectBlackSeg.modelChannel - 1;
                                                }
                                                else
                                                {
                                                    ch = 0;
                                                }
                                                HRegion regiongray = hregionTransLst[ch];
                                                HRegion hBaseregion = regiongray;
                                                int bindex = 0;
                                                for (int chidx = 0; chidx < CurrProduct.GetPos((int)Pos).MulRegions[k].Count; chidx++)
                                                {
                                                    if (CurrProduct.GetPos((int)Pos).MulRegions[k][chidx].id == detectBlackSeg.baseRegion)
                                                    {
                                                        bindex = chidx;
                                                    }
                                                }
                                                if (detectBlackSeg.baseRegion > 0)
                                                {
                                                    hBaseregion = hMulRegions[k][bindex];
                                                }
                                                else
                                                {
                                                    hBaseregion = regiongray;
                                                }

                                                if (Imgs[detectBlackSeg.imgchannel - 1] != null)
                                                {
                                                    HImage img;
                                                    if (detectBlackSeg.imgSpace == ImageSpace.原始)
                                                    {
                                                        img = Imgs[detectBlackSeg.imgchannel - 1];
                                                    }
                                                    else
                                                    {
                                                        img = SpaceImgs[detectBlackSeg.imgchannel - 1][(int)detectBlackSeg.imgSpace - 1];
                                                    }

                                                    List<HImage> spcaeImgs = null;
                                                    if (SpaceImgs != null && SpaceImgs.Count >= detectBlackSeg.imgchannel) spcaeImgs = SpaceImgs[detectBlackSeg.imgchannel - 1];

                                                    if (detectBlackSeg.connInspect)
                                                    {
                                                        HRegion regionArray = regiongray.Connection();
                                                        int num = regionArray.CountObj();
                                                        for (int zz = 1; zz <= num; zz++)
                                                        {
                                                            HRegion oneRegion = regionArray.SelectObj(zz);
                                                            IsFindDefect = _TDefect.FindBlobDefect(detectBlackSeg, oneRegion, hBaseregion, img, Imgs, out codedata, spcaeImgs, _Row, _Column, waferWidth, waferHeight);
                                                            oneRegion.Dispose();
                                                            if (codedata.Found)
                                                            {
                                                                break;
                                                            }
                                                        }
                                                        regionArray.Dispose();
                                                    }
                                                    else
                                                    {
                                                        IsFindDefect = _TDefect.FindBlobDefect(detectBlackSeg, regiongray, hBaseregion, img, Imgs, out codedata, spcaeImgs, _Row, _Column, waferWidth, waferHeight);
                                                    }
                                                }

                                                AddDefectData(ref small, 10, pfblacksegs, regiongray, k, j, ++regionid, detectBlackSeg, codedata);
                                                pfblacksegs = codedata.preFlawInfos;
                                            }
                                            else
                                            {
                                                if (AppCfg.Cfg.showMode)
                                                    small.RegionResult[k][j].Add(true);
                                            }
                                            pfs.Add(pfblacksegs);
                                            // This reset keeps the checks' time out of the 01
                                            // bucket, which then mostly counts the next region's
                                            // placement.
                                            regionTimer.Reset();
                                            #endregion
                                        }
                                        else
                                        {
                                            if (AppCfg.Cfg.showMode)
                                                small.RegionTrans[k].Add(null);
                                        }
                                        // sperationget was reset when this region started, so this
                                        // adds the region's whole time, checks included.
                                        RegionTime[k][j] += sperationget.GetTime();
                                        // Keyed by region index, which is unique within this
                                        // channel.
                                        PreFlaws.Add(j, pfs);
                                    }

                                    // Placed regions are disposed only after all regions of the
                                    // channel are done, because checks hold references into these
                                    // lists and the pseudo-line check reads the previous region's
                                    // list.
                                    TransRegionMap?.Dispose();
                                    TransRegionMap = null;
                                    foreach (var transMaps in MulTransRegionMaps)
                                    {
                                        foreach (var item in transMaps)
                                        {
                                            item?.Dispose();
                                        }
                                    }
                                }
                                // Added for every channel, so small.PreFlaws[k] is channel k's map
                                // even when that map is empty.
                                small.PreFlaws.Add(PreFlaws);
                                // Patch and channel numbers are one-based in the name, and a path
                                // is recorded even for disabled channels.
                                string flag = Pos + "-" + BigIndex + "-" + RowIndex + "x" + (ii + 1) + "-" + (k + 1) + ".jpg";
                                small.FileNames.Add(savePath + flag);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A patch whose checks fail is marked as one whose fine match failed, so
                        // it is not reported as checked.
                        small.IsRepeat = true;
                        Console.WriteLine(ex.ToString());
                        AppLog.Error(ex.ToString());
                    }

                    // Sorting runs once per finished patch, after every check has recorded its
                    // level.
                    small.SortDefectLevel();
                    small.ProcTime = current.GetTime();
                }
                ProcDone = true;
            }
            else
            {
                AppLog.Error("小料队列信息错误！");
            }
            ProcTime = (int)pp.GetTime();
            pp = null;
        }

        /// <summary>
        /// Returns the inputs for the measure check: the region model pose at model channel ch, and
        /// its fine-match pose plus the region's offsets and channel chIndex's corrections. This is
        /// the same pose the whole-patch placement uses, so the measure check ignores chip matches.
        /// chIndex is the channel and k is the region index. The returned image is a shared one
        /// from Imgs or SpaceImgs.
        /// </summary>
        private void GetDefectCheck(MeasureInfo meaInfo, HTuple MatchRows, HTuple MatchColumns, HTuple MatchAngle
            , int chIndex, int k, List<HRegion> RegionTransMap, out TransInfo trans, out HImage imgCheck)
        {
            int ch;
            if (CurrProduct.GetPos((int)Pos).mul_model_channel)
            {
                ch = meaInfo.modelChannel - 1;
            }
            else
            {
                ch = 0;
            }
            HRegion _R = RegionTransMap[ch];
            trans = new TransInfo();
            trans.ModelRow = CurrProduct.GetPos((int)Pos).RegionModelRows[ch];
            trans.ModelCol = CurrProduct.GetPos((int)Pos).RegionModelCols[ch];
            trans.ModelAngle = CurrProduct.GetPos((int)Pos).RegionModelAngles[ch];
            trans.MatchRow = MatchRows[ch] + CurrProduct.GetPos((int)Pos).MulRegions[chIndex][k].OffsetRow + RowOffset[chIndex];
            trans.MatchCol = MatchColumns[ch] + CurrProduct.GetPos((int)Pos).MulRegions[chIndex][k].OffsetCol + ColOffset[chIndex];
            trans.MatchAngle = MatchAngle[ch] + CurrProduct.GetPos((int)Pos).MulRegions[chIndex][k].OffsetAngle / 1000 + AngleOffset[chIndex];

            imgCheck = null;
            if (meaInfo.imgSpace == ImageSpace.原始)
            {
                imgCheck = Imgs[meaInfo.imgchannel - 1];
            }
            else
            {
                imgCheck = SpaceImgs[meaInfo.imgchannel - 1][(int)meaInfo.imgSpace - 1];
            }
        }

        /// <summary>
        /// Picks the region and image for the pseudo-line check. In merge mode it blends space
        /// images 1 to 3 of the check's channel with the r, g and b scales, cropped to the region's
        /// bounding box, and returns the region moved into that crop along with the moving
        /// transform. Otherwise it returns a copy of the placed region, the chosen image cut to it,
        /// and a null transform. The caller disposes the returned region and image.
        /// </summary>
        private void GetDefectCheck(LinesDetectInfo defect
            , List<HRegion> RegionTransMap, out HRegion regionTrans, out HHomMat2D trans, out HImage imgCheck)
        {
            regionTrans = null;
            imgCheck = null;
            trans = null;
            int ch;
            if (CurrProduct.GetPos((int)Pos).mul_model_channel)
            {
                ch = defect.modelChannel - 1;
            }
            else
            {
                ch = 0;
            }
            // Merge mode blends the space images at indexes 1 to 3; a channel with fewer takes the
            // plain path below.
            if (defect.isMerge
                && SpaceImgs.Count >= defect.imgchannel && SpaceImgs[defect.imgchannel - 1].Count > 3)
            {
                // Bounding box of the placed region; its top-left corner becomes the crop origin.
                RegionTransMap[ch].SmallestRectangle1(out int r1, out int c1, out int r2, out int c2);

                HRegion hregion = new HRegion();
                hregion.GenRectangle1(r1, c1, r2, c2);
                trans = new HHomMat2D();
                // A rigid transform from (r1, c1) at angle 0 to the origin at angle 0 is a pure
                // shift. A box starting at row 120 and column 340 moves everything up 120 and left
                // 340, and TransDefectData later applies the inverse.
                trans.VectorAngleToRigid(r1, c1, 0, 0, 0, 0);
                regionTrans = trans.AffineTransRegion(RegionTransMap[ch], "nearest_neighbor");
                HImage im1 = SpaceImgs[defect.imgchannel - 1][1].ReduceDomain(hregion);
                HImage im2 = SpaceImgs[defect.imgchannel - 1][2].ReduceDomain(hregion);
                HImage im3 = SpaceImgs[defect.imgchannel - 1][3].ReduceDomain(hregion);
                // CropDomain cuts each reduced image to the box, so all three images share the
                // shifted coordinates of regionTrans.
                HImage im1c = im1.CropDomain();
                HImage im2c = im2.CropDomain();
                HImage im3c = im3.CropDomain();

                // The merged image is new and belongs to the caller; the intermediate images are
                // disposed here.
                imgCheck = ImgProcUtil.MergeImage(im1c, im2c, im3c, defect.rScale, defect.gScale, defect.bScale);

                im1?.Dispose();
                im2?.Dispose();
                im3?.Dispose();
                im1c?.Dispose();
                im2c?.Dispose();
                im3c?.Dispose();
                hregion?.Dispose();
            }
            else
            {
                // The region is cloned so the caller can dispose it without touching the
                // placed-region list.
                regionTrans = RegionTransMap[ch].Clone();
                if (defect.imgSpace == ImageSpace.原始)
                {
                    imgCheck = Imgs[defect.imgchannel - 1].ReduceDomain(regionTrans);
                }
                else
                {
                    imgCheck = SpaceImgs[defect.imgchannel - 1][(int)defect.imgSpace - 1].ReduceDomain(regionTrans);
                }
            }
        }
        /// <summary>
        /// Makes the same choice as the pseudo-line overload for a DynDefectInfo, used by the
        /// white-point check, and with the same ownership of its outputs.
        /// </summary>
        private void GetDefectCheck(DynDefectInfo defect
            , List<HRegion> RegionTransMap, int chIndex, out HRegion regionTrans, out HHomMat2D trans, out HImage imgCheck)
        {
            regionTrans = null;
            imgCheck = null;
            trans = null;
            int ch;
            if (CurrProduct.GetPos((int)Pos).mul_model_channel)
            {
                ch = defect.modelChannel - 1;
            }
            else
            {
                ch = 0;
            }
            if (defect.isMerge
                && SpaceImgs.Count >= defect.imgchannel && SpaceImgs[defect.imgchannel - 1].Count > 3)
            {
                RegionTransMap[ch].SmallestRectangle1(out int r1, out int c1, out int r2, out int c2);

                HRegion hregion = new HRegion();
                hregion.GenRectangle1(r1, c1, r2, c2);
                trans = new HHomMat2D();
                // The transform is returned so the caller can map results back with
                // TransDefectData. It stays null on the plain path, which tells the caller to skip
                // that step.
                trans.VectorAngleToRigid(r1, c1, 0, 0, 0, 0);
                regionTrans = trans.AffineTransRegion(RegionTransMap[ch], "nearest_neighbor");
                HImage im1 = SpaceImgs[defect.imgchannel - 1][1].ReduceDomain(hregion);
                HImage im2 = SpaceImgs[defect.imgchannel - 1][2].ReduceDomain(hregion);
                HImage im3 = SpaceImgs[defect.imgchannel - 1][3].ReduceDomain(hregion);
                HImage im1c = im1.CropDomain();
                HImage im2c = im2.CropDomain();
                HImage im3c = im3.CropDomain();

                imgCheck = ImgProcUtil.MergeImage(im1c, im2c, im3c, defect.rScale, defect.gScale, defect.bScale);

                im1?.Dispose();
                im2?.Dispose();
                im3?.Dispose();
                im1c?.Dispose();
                im2c?.Dispose();
                im3c?.Dispose();
                hregion?.Dispose();
            }
            else
            {
                // Cutting the image to the region means the check sees only pixels inside the
                // placed region.
                regionTrans = RegionTransMap[ch].Clone();
                if (defect.imgSpace == ImageSpace.原始)
                {
                    imgCheck = Imgs[defect.imgchannel - 1].ReduceDomain(regionTrans);
                }
                else
                {
                    imgCheck = SpaceImgs[defect.imgchannel - 1][(int)defect.imgSpace - 1].ReduceDomain(regionTrans);
                }

            }
        }

        /// <summary>
        /// 获取当前通道的检测信息
        /// </summary>
        private void GetDefectCheck(ThreDefectInfo defect
            , List<HRegion> RegionTransMap, int chIndex, out HRegion regionTrans, out HHomMat2D trans, out HImage imgCheck)
        {
            // Used by the black-dot check. The caller disposes regionTrans and imgCheck, and maps
            // results back only when trans is not null.
            regionTrans = null;
            imgCheck = null;
            trans = null;
            int ch;
            if (CurrProduct.GetPos((int)Pos).mul_model_channel)
            {
                ch = defect.modelChannel - 1;
            }
            else
            {
                ch = 0;
            }
            if (defect.isMerge
                && SpaceImgs.Count >= defect.imgchannel && SpaceImgs[defect.imgchannel - 1].Count > 3)
            {
                RegionTransMap[ch].SmallestRectangle1(out int r1, out int c1, out int r2, out int c2);

                HRegion hregion = new HRegion();
                hregion.GenRectangle1(r1, c1, r2, c2);
                trans = new HHomMat2D();
                trans.VectorAngleToRigid(r1, c1, 0, 0, 0, 0);
                regionTrans = trans.AffineTransRegion(RegionTransMap[ch], "nearest_neighbor");
                HImage im1 = SpaceImgs[defect.imgchannel - 1][1].ReduceDomain(hregion);
                HImage im2 = SpaceImgs[defect.imgchannel - 1][2].ReduceDomain(hregion);
                HImage im3 = SpaceImgs[defect.imgchannel - 1][3].ReduceDomain(hregion);
                HImage im1c = im1.CropDomain();
                HImage im2c = im2.CropDomain();
                HImage im3c = im3.CropDomain();
                imgCheck = ImgProcUtil.MergeImage(im1c, im2c, im3c, defect.rScale, defect.gScale, defect.bScale);
                im1?.Dispose();
                im2?.Dispose();
                im3?.Dispose();
                im1c?.Dispose();
                im2c?.Dispose();
                im3c?.Dispose();
                hregion?.Dispose();
            }
            else
            {
                regionTrans = RegionTransMap[ch].Clone();
                if (defect.imgSpace == ImageSpace.原始)
                {
                    imgCheck = Imgs[defect.imgchannel - 1].ReduceDomain(regionTrans);
                }
                else
                {
                    imgCheck = SpaceImgs[defect.imgchannel - 1][(int)defect.imgSpace - 1].ReduceDomain(regionTrans);
                }

            }
        }
        /// <summary>
        /// 用于将mesa等操作的检测结果转换回最初始的原图的坐标系的结果
        /// </summary>
        private void TransDefectData(DefectData defectData, HHomMat2D transThre)
        {
            // The inverse of the crop shift moves results back to image coordinates. For a shift
            // of (-120, -340) it adds 120 to rows and 340 to columns.
            HHomMat2D homT = transThre.HomMat2dInvert();
            // TDRegion is reused as scratch: each result region is transformed into it, the old
            // region is disposed, and a clone is stored, so every stored region is a new object.
            HRegion TDRegion = new HRegion();
            if (defectData.TransRegion != null)
            {
                TDRegion?.Dispose();
                TDRegion = homT.AffineTransRegion(defectData.TransRegion, "nearest_neighbor");
                defectData.TransRegion?.Dispose();
                defectData.TransRegion = TDRegion.Clone();
            }
            if (defectData.DefectRegion != null)
            {
                TDRegion?.Dispose();
                TDRegion = homT.AffineTransRegion(defectData.DefectRegion, "nearest_neighbor");
                defectData.DefectRegion?.Dispose();
                defectData.DefectRegion = TDRegion.Clone();
            }
            if (defectData.TransRegionEro != null)
            {
                TDRegion?.Dispose();
                TDRegion = homT.AffineTransRegion(defectData.TransRegionEro, "nearest_neighbor");
                defectData.TransRegionEro?.Dispose();
                defectData.TransRegionEro = TDRegion.Clone();
            }
            // Pre-flaw and flaw regions are mapped too, so display and reporting use image
            // coordinates for all of them.
            for (int i = 0; i < defectData.preFlawInfos.Count; i++)
            {
                TDRegion?.Dispose();
                TDRegion = homT.AffineTransRegion(defectData.preFlawInfos[i].hRegion, "nearest_neighbor");
                defectData.preFlawInfos[i].hRegion?.Dispose();
                defectData.preFlawInfos[i].hRegion = TDRegion.Clone();
            }
            for (int i = 0; i < defectData.flawInfos.Count; i++)
            {
                TDRegion?.Dispose();
                TDRegion = homT.AffineTransRegion(defectData.flawInfos[i].hRegion, "nearest_neighbor");
                defectData.flawInfos[i].hRegion?.Dispose();
                defectData.flawInfos[i].hRegion = TDRegion.Clone();
            }

        }
        /// <summary>
        /// 记录缺陷信息
        /// </summary>
        private void AddDefectData(ref SmallInfo small, int algorithm_index, List<PreFlawInfo> PreFlaws, HRegion regionTrans, int chIndex, int k, int defectIndex
            , DefectBaseInfo defect, DefectData defectData)
        {
            // Records one check's result on the patch. In showMode it collects pre-flaws and
            // display regions. When the check found a defect, it tags the result with the
            // algorithm index and the one-based region number, updates the patch's defect fields
            // and channel result, and adds a level entry for each new NG level. Errors are logged
            // at Info level and swallowed, so a failure here does not flag the patch.
            try
            {
                if (AppCfg.Cfg.showMode)
                {
                    PreFlaws.AddRange(defectData.preFlawInfos);
                    if (regionTrans != null)
                    {
                        // This writes at index k, so RegionTrans[chIndex] must already hold an
                        // entry for region k; the placement step adds one in showMode.
                        small.RegionTrans[chIndex][k] = regionTrans.Clone();
                    }
                    if (defectData.TransRegionEro != null)
                    {
                        small.RegionTransEro[chIndex][k] = defectData.TransRegionEro.Clone();
                    }
                }
                if (defectData.Found)
                {
                    // defectData.defectID becomes the algorithm index, not the defect class id;
                    // the class id goes to small.defectID and to the flaws.
                    defectData.defectID = algorithm_index;
                    defectData.regionID = k + 1;
                    defectData.imgchannel = defect.imgchannel;
                    // The last defect found overwrites defectID and defectData. DefectIDs keeps
                    // every defect found.
                    small.defectID = defect.defectID;
                    small.defectData = defectData;
                    small.DefectIDs.Add(defect.defectID);
                    // One defect marks the whole channel as failed.
                    small.ChannelResult[chIndex] = 1;
                    int levelID = 1000;
                    // levelID ends up as the NGLevel of the product's class for this id, or of a
                    // new DefectClass when the product has no such class.
                    DefectClass defectClass = CurrProduct.GetDefectByID(defect.defectID);
                    if (defectClass == null) defectClass = new DefectClass();
                    if (defectClass != null)
                        levelID = defectClass.NGLevel;
                    // Only one level entry is kept per NG level, so a second defect of the same
                    // level adds nothing. The entry id is defectIndex plus one, so the check
                    // passed regionid 2 gets id 3.
                    bool ex = small.AllDefectLevel.Exists(d => d.LevelID == levelID);
                    if (!ex)
                        small.AllDefectLevel.Add(new DefectLevelInfo(++defectIndex, defect.defectID, levelID, defect.imgchannel, defectClass.ReportID, 1));
                    if (AppCfg.Cfg.showMode)
                    {
                        small.RegionResult[chIndex][k].Add(false);
                        if (defectData.flawInfos.Count > 0)
                        {
                            foreach (var flawInfo in defectData.flawInfos)
                            {
                                if (flawInfo != null)
                                {
                                    flawInfo.regionID = k + 1;
                                    flawInfo.defectID = defect.defectID;
                                    // Each flaw's imgChannel is set to the one-based channel being
                                    // checked, and its defectIndex to the algorithm index.
                                    flawInfo.imgChannel = chIndex + 1;
                                    flawInfo.defectIndex = defectData.defectID;
                                }
                            }
                            small.Flaws.AddRange(defectData.flawInfos);
                        }
                    }
                }
                else
                {
                    if (AppCfg.Cfg.showMode)
                        small.RegionResult[chIndex][k].Add(true);
                }
            }
            catch (Exception ex)
            {
                AppLog.Info(ex.ToString());
            }
        }

        /// <summary>
        /// Builds one slot per channel, holding either that channel's index, meaning its region
        /// must be transformed, or -1, meaning skip it. Every check that reads a placed region
        /// marks the channel it uses. If none of them is enabled, channel 0 is used so the region
        /// is still placed once. A region that is not enabled gets a list that is all -1.
        /// </summary>
        private List<int> GetTransLst(RegionInfo region)
        {
            // Example with three channels in multi-model mode: for an enabled region, lines on
            // model channel 2 and the gray check on model channel 3 give [-1, 1, 2], and no
            // enabled check gives [0, -1, -1].
            List<int> transLst = new List<int>();
            for (int i = 0; i < CurrProduct.GetPos((int)Pos).ChannelCount; i++)
            {
                transLst.Add(-1);
            }
            if (region.enabled)
            { //最大区域需要区域变换的信息
                // The lines, pseudo-line and AI checks use modelChannel - 1 even in single-model
                // mode, so their modelChannel must lie between 1 and ChannelCount; in that mode
                // ProcSmall replaces the list with slot 0 anyway. Since each slot only ever holds
                // its own index, Contains is true only when the slot is already set.
                if (region.LinesDefect.enabled && !transLst.Contains(region.LinesDefect.modelChannel - 1))
                {
                    transLst[region.LinesDefect.modelChannel - 1] = region.LinesDefect.modelChannel - 1;
                }
                if (region.psLinesDefect.enabled && !transLst.Contains(region.psLinesDefect.modelChannel - 1))
                {
                    transLst[region.psLinesDefect.modelChannel - 1] = region.psLinesDefect.modelChannel - 1;
                }

                if (region.AiDefect.enabled && !transLst.Contains(region.AiDefect.modelChannel - 1))
                {
                    transLst[region.AiDefect.modelChannel - 1] = region.AiDefect.modelChannel - 1;
                }
                foreach (DefectBaseInfo check in new DefectBaseInfo[] { region.HeiDianDefect, region.HeiXianDefect, region.offsetDefect, region.HeiDianDefect1, region.HeiXianDefect1 })
                {
                    // The blob, offset and dynamic checks follow mul_model_channel and use slot 0
                    // in single-model mode.
                    int ch = CurrProduct.GetPos((int)Pos).mul_model_channel ? check.modelChannel - 1 : 0;
                    // The property pattern also counts a DynDefectInfo whose funenable is set.
                    // This matches ProcSmall, which runs those checks when they are enabled or
                    // funenable is set.
                    if (check.enabled || check is DynDefectInfo { funenable: true })
                    {
                        transLst[ch] = ch;
                    }
                }

                bool tempEmp = false;
                for (int i = 0; i < CurrProduct.GetPos((int)Pos).ChannelCount; i++)
                {
                    if (transLst[i] != -1)
                    {
                        tempEmp = true;
                    }
                }
                if (!tempEmp)
                {
                    transLst[0] = 0;
                }
            }
            return transLst;
        }


    }
}
