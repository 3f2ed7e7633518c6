/*
 * Builds and uses a mapping from laser-image pixel positions to physical laser positions.
 * Calibration finds round marks in an image, orders them into a grid with
 * ImgProcUtil.SortMatchPlus, gives each mark a physical coordinate, and writes the pixel/physical
 * pairs as four .tup files plus an affine matrix. InitializeTransformer reads those four files
 * back, and InitializeTransformerCSP reads a CSV of pairs instead; both replace the shared
 * CoordinateTransformer on the singleton. GetCalibrationData and GetCalibrationDataCSP locate
 * marks in a new laser image, send each pixel position through that transformer, add the product's
 * laser offsets and return the points as LaserResultLED JSON. One of the Initialize methods must
 * succeed before either Get method runs, because both dereference CoordinateTransformer.
 */
using HalconDotNet;
using Newtonsoft.Json;
using Sense.Algorithm.Comm;
using Sense.Algorithm.SolidWelding;
using Sense.Client.Proto;
using Sense.Client.SDK;
using Sense.Socket.AOIClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Sense.Algorithm.PCB
{
    public class LaserManager
    {
        #region 构造函数
        /// <summary>
        /// Created on first read of Instance, so InitializeTransformer and the Get methods all
        /// share one instance and one CoordinateTransformer.
        /// </summary>
        private static LaserManager _instance;
        public static LaserManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LaserManager();
                }
                return _instance;
            }
        }

        // 新增：坐标转换器属性
        public FastCoordinateTransformer CoordinateTransformer { get; private set; }
        /// <summary>
        /// 初始坐标转换
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="materialID"></param>
        /// <returns></returns>
        public bool InitializeTransformer(int productID, string materialID)
        {
            try
            {
                // Files live under <base>/<productID>/Pos3, or under
                // <base>/AlgorithmConfig/<materialID>/Pos3 when BLL.IsHost. A null materialID
                // becomes an empty segment, which makes the path <base>/AlgorithmConfig/Pos3.
                string path_Height = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{productID}", "Pos3");
                if (BLL.IsHost) path_Height = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlgorithmConfig", materialID ?? "", "Pos3");

                HTuple hv_Column_pix = new HTuple();
                HTuple hv_Row_pix = new HTuple();
                HTuple hv_Column_real = new HTuple();
                HTuple hv_Row_real = new HTuple();
                //打开文件
                hv_Column_pix = HTuple.ReadTuple((HTuple)Path.Combine(path_Height, "ColumnPixel.tup"));
                hv_Row_pix = HTuple.ReadTuple((HTuple)Path.Combine(path_Height, "RowPixel.tup"));
                hv_Column_real = HTuple.ReadTuple((HTuple)Path.Combine(path_Height, "ColumnReal.tup"));
                hv_Row_real = HTuple.ReadTuple((HTuple)Path.Combine(path_Height, "RowReal.tup"));

                List<CalibrationPoint> allCalibrationPoints = [];
                // The count comes from the row-pixel tuple, and the other three are read with the
                // same index. If one of them is shorter, indexing throws, the catch returns false,
                // and the earlier CoordinateTransformer is left in place.
                for (int i = 0; i < hv_Row_pix.Length; i++)
                {
                    CalibrationPoint point = new()
                    {
                        PixelRow = hv_Row_pix[i].D,
                        PixelCol = hv_Column_pix[i].D,
                        RealRow = hv_Row_real[i].D,
                        RealCol = hv_Column_real[i].D
                    };
                    allCalibrationPoints.Add(point);
                }

                // The transformer is replaced only after every point has been read. A failure
                // partway through therefore never leaves a half-built transformer in the property.
                CoordinateTransformer = new FastCoordinateTransformer();
                CoordinateTransformer.Initialize(allCalibrationPoints);
                return true;
            }
            catch (Exception e)
            {
                AppLog.Error($"当前料型id:{productID},{materialID},激光初始化失败。{e.ToString()}");
                return false;
            }
        }
        /// <summary>
        /// 激光坐标转换CSP
        /// </summary>
        /// <returns></returns>
        public bool InitializeTransformerCSP()
        {
            try
            {
                // The CSP pairs come from a fixed file under the machine configuration folder, not
                // from the per-product Pos3 folder.
                string pathSetting = AppCfg.Cfg.MachinePath;
                var cspPath = Path.Combine(pathSetting, "Configurations", "CSP_LaserCalibrationPoints.csv");
                var lines = File.ReadAllLines(cspPath);
                List<CalibrationPoint> allCalibrationPoints = [];
                for (int i = 0; i < lines.Length; i++)
                {
                    // Each line must hold at least four comma-separated numbers: pixel row, pixel
                    // column, real row, real column. A header line or a blank line makes
                    // double.Parse throw, and the method then returns false. Parsing uses the
                    // current culture.
                    var item = lines[i].Split(',');
                    CalibrationPoint point = new()
                    {
                        PixelRow = double.Parse(item[0]),
                        PixelCol = double.Parse(item[1]),
                        RealRow = double.Parse(item[2]),
                        RealCol = double.Parse(item[3])
                    };
                    allCalibrationPoints.Add(point);
                }

                CoordinateTransformer = new FastCoordinateTransformer();
                CoordinateTransformer.Initialize(allCalibrationPoints);
                return true;
            }
            catch (Exception e)
            {
                AppLog.Error("激光初始化失败。" + e.ToString());
                return false;
            }
        }
        /// <summary>
        /// 激光校准
        /// </summary>
        /// <returns></returns>
        public bool Calibration(HImage image, int productID, string materialID, out List<CalibrationPoint> calibrationPoints)
        {
            calibrationPoints = [];
            try
            {
                // Uses the same folder rule as InitializeTransformer, so the tuples written below
                // are the ones that method reads later.
                string path_Height = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{productID}", "Pos3");
                if (BLL.IsHost) path_Height = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlgorithmConfig", materialID ?? "", "Pos3");

                image.GetImageSize(out int width, out int height);
                HRegion region = image.GetDomain();

                var imageBehindSock = new HImage(Path.Combine(path_Height, "ImageRotated.bmp"));
                var region_Thr = imageBehindSock.Threshold(60, 255);
                var regionClosing = region_Thr.ClosingCircle(3.5);
                var regionConnectSock = regionClosing.Connection();
                var regionConvex = regionConnectSock.ShapeTrans("convex");
                var regionMax = regionConvex.SelectShapeStd("max_area", 70);

                //镂空 黑胶的大小尺寸
                HRegion rectangle1 = new HRegion();
                HRegion rectangle2 = new HRegion();
                // Two fixed rotated rectangles are built, with their angles given in degrees and
                // converted to radians. They are joined and cut out of the image domain so that
                // nothing inside them is thresholded.
                rectangle1.GenRectangle2(974.661, -2.19049, new HTuple(-91.2546).TupleRad().D, 571.229, 22.6045);
                rectangle2.GenRectangle2(1123.57, 5480.79, new HTuple(-89.0963).TupleRad().D, 660.798, 33.3502);

                // 求并集
                HRegion union = rectangle1.Union2(rectangle2);
                HRegion region_diff = region.Difference(union);
                HImage image_reduced2 = image.ReduceDomain(region_diff);

                // Marks pixels brighter than their local 45×45 mean, with a 0.8 standard-deviation
                // factor and a minimum contrast of 15. Blobs of 100 pixels or more are kept and
                // merged into one region.
                var regionThreshold = image_reduced2.VarThreshold(45, 45, 0.8, 15, "light");
                var connectedRegions = regionThreshold.Connection();
                var selectedRegions = connectedRegions.SelectShape("area", "and", 100, 99999999);
                var projectedRegions1 = selectedRegions.Union1();
                // Closing with radius 3.5 joins fragments that lie close together before the
                // region is split into blobs again. FillUp then closes holes, so a ring-shaped
                // mark counts as a solid disk in the circularity test.
                var singleRegionClosing3 = projectedRegions1.ClosingCircle(3.5);
                projectedRegions1.Dispose();
                projectedRegions1 = singleRegionClosing3.Connection();
                var regionFillUp = projectedRegions1.FillUp();
                selectedRegions.Dispose();
                // Only blobs with circularity from 0.6 to 1 are kept. The enclosing-circle centres
                // of these blobs are the candidate calibration points.
                selectedRegions = regionFillUp.SelectShape("circularity", "and", 0.6, 1);
                HTuple rowCenter, colCenter, radius;
                selectedRegions.SmallestCircle(out rowCenter, out colCenter, out radius);

                //通过这中方法得到排序一定是从左到右，从上到卜。    
                var productInfo = new ProductInfo();
                // The sort is told the grid pitch is 30 and the grid size is the configured
                // PointNumX × PointNumY. SortMatchPlus then fills result.SmallsByRow with the
                // centres, row by row, each carrying its grid X/Y.
                productInfo.Positions.Add(new PositionInfo { id = 1, DistanceY = 30, DistanceX = 30 });
                productInfo.DistanceX = 30;
                productInfo.DistanceY = (30);
                productInfo.LaserConfig = new LaserConfigInfo
                {
                    LaserAreas = [new LaserAreaInfo() { ChipNumX = AppCfg.Cfg.LaserCali.PointNumX, ChipNumY = AppCfg.Cfg.LaserCali.PointNumY }]
                };
                HTuple productState = new();
                HTuple algorithmState = new();
                // One state entry per detected centre: every product state is 0 and every
                // algorithm state is 1.
                productState = HTuple.TupleGenConst(rowCenter.Length, 0);
                algorithmState = HTuple.TupleGenConst(rowCenter.Length, 1);
                var result = new ResultInfo
                {
                    SmallsByRow = []
                };

                var paramFile = new ParamFile();
                ImgProcUtil.SortMatchPlus(productInfo, rowCenter, colCenter, productState, algorithmState, ref result, paramFile, true);

                HTuple hv_Row_pix = new HTuple();
                HTuple hv_Column_pix = new HTuple();
                HTuple hv_Row_real = new HTuple();
                HTuple hv_Column_real = new HTuple();
                //（主设备）像素坐标和物理坐标的映射矩阵
                foreach (var rowInfo in result.SmallsByRow)
                {
                    foreach (var small in rowInfo.Value.SmallInfos)
                    {
                        //判断row col 和说有选中的圆的距离，小于30，就说明为正确气泡
                        selectedRegions.Union1().DistancePr(small.Row, small.Column, out double distance, out double _);
                        if (distance > 50) continue;
                        // Grid indices become physical units. For example, Y = 10 gives RowTrans =
                        // 44 − 10 + 0.5 = 34.5, and X = 100 gives ColumnTrans = 100 − 89 − 0.5 =
                        // 10.5. Rows increase as Y decreases, so the physical row axis runs
                        // opposite to the image row axis.
                        small.RowTrans = (44 - small.Y) + 0.5;
                        small.ColumnTrans = (small.X - 89) + (-0.5);
                        // The four tuples grow together, one element each per accepted point,
                        // which keeps index i aligned across all files.
                        hv_Row_pix = hv_Row_pix.TupleConcat(small.Row);
                        hv_Column_pix = hv_Column_pix.TupleConcat(small.Column);
                        hv_Row_real = hv_Row_real.TupleConcat(small.RowTrans);
                        hv_Column_real = hv_Column_real.TupleConcat(small.ColumnTrans);

                        CalibrationPoint point = new()
                        {
                            PixelRow = small.Row,
                            PixelCol = small.Column,
                            RealRow = small.RowTrans,
                            RealCol = small.ColumnTrans
                        };
                        calibrationPoints.Add(point);
                    }
                }

                HHomMat2D HomMat2D = new HHomMat2D();
                // The tuples are written before the matrix is fitted. If the fit below throws, the
                // pairs are already on disk and InitializeTransformer will still load them, even
                // though the method returns false.
                hv_Column_pix.WriteTuple(Path.Combine(path_Height, "ColumnPixel.tup"));
                hv_Row_pix.WriteTuple(Path.Combine(path_Height, "RowPixel.tup"));
                hv_Column_real.WriteTuple(Path.Combine(path_Height, "ColumnReal.tup"));
                hv_Row_real.WriteTuple(Path.Combine(path_Height, "RowReal.tup"));
                // Fits an affine pixel-to-physical matrix by least squares. Columns are passed as
                // the first coordinate and rows as the second, and an affine fit needs at least
                // three non-collinear pairs. GetCalibrationData later reads this file back.
                HomMat2D.VectorToHomMat2d(hv_Column_pix, hv_Row_pix, hv_Column_real, hv_Row_real);
                HOperatorSet.WriteTuple(HomMat2D, Path.Combine(path_Height, "laser_calibration.tup"));
                return true;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// CSP激光校准
        /// </summary>
        /// <param name="image"></param>
        /// <param name="rectRegion"></param>
        /// <param name="pointNumX"></param>
        /// <param name="pointNumY"></param>
        /// <param name="pointDistance"></param>
        /// <param name="laserCali"></param>
        /// <returns></returns>
        public bool CalibrationCSP(HImage image, HRegion rectRegion, int pointNumX, int pointNumY, int pointDistance, LaserCaliInfo laserCali, out List<CalibrationPoint> calibrationPoints)
        {
            calibrationPoints = [];
            try
            {
                image.GetImageSize(out int width, out int height);
                // Only the given rectangle is searched. There, pixels brighter than their local
                // 30×30 mean by at least 10 are joined by a radius-3.5 closing and split into
                // blobs.
                var imageReduced = image.ReduceDomain(rectRegion);

                var regionThreshold = imageReduced.VarThreshold(30, 30, 0.8, 10, "light");
                var connectedRegions = regionThreshold.ClosingCircle(3.5).Connection();
                connectedRegions.SmallestCircle(out HTuple row0, out HTuple column0, out HTuple radius0);
                //连通矩阵内最大的
                var connectedMaxRegions = new HRegion();
                // Each blob is replaced by its enclosing circle, and circles with area below 150
                // are dropped. For example, radius 7 gives about 154 and is kept, while radius 6
                // gives about 113 and is removed. The kept circles' centres are then taken again.
                connectedMaxRegions.GenCircle(row0, column0, radius0);
                var selectedRegions = connectedMaxRegions.SelectShape("area", "and", 150, double.MaxValue);
                selectedRegions.SmallestCircle(out HTuple rowCenter, out HTuple colCenter, out HTuple radius);

                //通过这中方法得到排序一定是从左到右，从上到卜。    
                var productInfo = new ProductInfo();
                // The sort spacing comes from pointDistance. The grid counts still come from
                // AppCfg.Cfg.LaserCali, not from the pointNumX/pointNumY arguments.
                productInfo.Positions.Add(new PositionInfo { id = 1, DistanceY = pointDistance, DistanceX = pointDistance });
                productInfo.DistanceX = pointDistance;
                productInfo.DistanceY = (pointDistance);
                productInfo.LaserConfig = new LaserConfigInfo
                {
                    LaserAreas = [new LaserAreaInfo() { ChipNumX = AppCfg.Cfg.LaserCali.PointNumX, ChipNumY = AppCfg.Cfg.LaserCali.PointNumY }]
                };
                HTuple productState = new();
                HTuple algorithmState = new();
                productState = HTuple.TupleGenConst(rowCenter.Length, 0);
                algorithmState = HTuple.TupleGenConst(rowCenter.Length, 1);
                var result = new ResultInfo
                {
                    SmallsByRow = []
                };
                var paramFile = new ParamFile();
                ImgProcUtil.SortMatchPlus(productInfo, rowCenter, colCenter, productState, algorithmState, ref result, paramFile, true);

                HTuple _hv_Row_pix = new HTuple();
                HTuple _hv_Column_pix = new HTuple();
                HTuple _hv_Row_real = new HTuple();
                HTuple _hv_Column_real = new HTuple();
                //（主设备）像素坐标和物理坐标的映射矩阵
                foreach (var rowInfo in result.SmallsByRow)
                {
                    foreach (var small in rowInfo.Value.SmallInfos)
                    {
                        // The row number is flipped so that the bottom grid row gets the lowest
                        // value, and then shifted by the configured bottom-left origin. For
                        // example, pointNumY = 10, row key 3 and PointLeftBottomY = 2 give 10 − 3
                        // + 2 = 9. X = 4 with PointLeftBottomX = 1 gives column 5.
                        small.RowTrans = pointNumY - rowInfo.Key + laserCali.PointLeftBottomY;
                        small.ColumnTrans = small.X  + laserCali.PointLeftBottomX;
                        _hv_Row_pix = _hv_Row_pix.TupleConcat(small.Row);
                        _hv_Column_pix = _hv_Column_pix.TupleConcat(small.Column);
                        _hv_Row_real = _hv_Row_real.TupleConcat(small.RowTrans);
                        _hv_Column_real = _hv_Column_real.TupleConcat(small.ColumnTrans);
                        CalibrationPoint point = new()
                        {
                            PixelRow = small.Row,
                            PixelCol = small.Column,
                            RealRow = small.RowTrans,
                            RealCol = small.ColumnTrans
                        };
                        calibrationPoints.Add(point);
                    }
                }
                // Nothing is written to disk here. The caller receives the pairs in
                // calibrationPoints and decides what to do with them.
                return true;
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// 获取激光矫正后的数据
        /// </summary>
        /// <param name="imageLaser"></param>
        /// <returns></returns>
        public string GetCalibrationData(HImage imageLaser, int productID, string materialID, string title, out List<LaserPoint> laserPoints)
        {
            laserPoints = [];
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{productID}", "Pos3");
                if (BLL.IsHost) path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlgorithmConfig", materialID ?? "", "Pos3");

                var productInfo = AppCfg.Cfg.GetProduct(productID);
                //读入离线存储的转换矩阵laser_calibration.tup
                var pathTemp = Path.Combine(path, "laser_calibration.tup");
                // Each required file is checked in turn, and if any one is missing the method
                // returns an empty string. So an empty result means configuration is missing, a
                // JSON string means success, and the fixed path string at the end means an
                // exception was caught.
                if (!File.Exists(pathTemp)) return string.Empty;
                HTuple transMat = new HTuple();
                HOperatorSet.ReadTuple(pathTemp, out transMat);
                HHomMat2D hommat2D = new(transMat);
                //打开online文件夹，读入多张模板模的点
                var path1 = Path.Combine(path, "laser_mark.shm");
                if (!File.Exists(path1)) return string.Empty;
                var shapeModel0 = new HShapeModel();
                shapeModel0.ReadShapeModel(path1);
                //读入模板的角度，可能会用于后面的靠近模板角度

                var path2 = Path.Combine(path, "Template_Info.csv");
                if (!File.Exists(path2)) return string.Empty;
                var str = File.ReadAllText(path2);
                var strs = str.Split(",");
                // The template file's first fields are column, row and angle, in that order. They
                // are the template pose recorded when the reference points were captured.
                double col11 = double.Parse(strs[0]);
                double row11 = double.Parse(strs[1]);
                double angle = double.Parse(strs[2]);
                //打开online文件夹，ROI区域，在该区域查找模板
                var path3 = Path.Combine(path, "laser_3.tif");
                if (!File.Exists(path3)) return string.Empty;
                var region = new HRegion();
                region.ReadRegion(path3);

                var path4 = Path.Combine(path, "laser_2.shm");
                if (!File.Exists(path4)) return string.Empty;
                var shapeModel = new HShapeModel();
                shapeModel.ReadShapeModel(path4);
                #region 获取回归线 start
                var image_reduced = imageLaser.ReduceDomain(region);
                // The board template is searched for only inside the stored ROI. The search allows
                // −0.39 rad plus 0.78 rad of rotation, a minimum score of 0.5 and one match. If
                // nothing is found, the method returns an empty string.
                image_reduced.FindShapeModel(shapeModel0, -0.39, 0.78, 0.5, 1,
                   0.5, "least_squares", 0, 0.9, out HTuple row1, out HTuple column1, out HTuple angle1, out HTuple score1);

                if (row1.Length == 0)return string.Empty;

                var pathRef = Path.Combine(path, "Reference_Info_Test.csv");
                var lines = File.ReadLines(pathRef);
                foreach (var line in lines)
                {
                    var fileds = line.Split(",");
                    // Each reference line holds: key, label Y, label X, pixel row, pixel column.
                    // Lines with fewer than five fields are skipped, but bad numbers in a full
                    // line throw.
                    if (fileds.Length < 5) continue;
                    var laserPoint = new LaserPoint()
                    {
                        RegionKey = fileds[0],
                        LabelY = int.Parse(fileds[1]),
                        LabelX = int.Parse(fileds[2]),
                        PixelRow = double.Parse(fileds[3]),
                        PixelColumn = double.Parse(fileds[4]),
                    };
                    laserPoints.Add(laserPoint);
                }

                //横坐标6个点的的距离
                var point00 = laserPoints.FirstOrDefault(p => p.LabelX == 0 && p.LabelY == 0);
                var point10 = laserPoints.FirstOrDefault(p => p.LabelX == 1 && p.LabelY == 0);
                var pointRefXDistance = Math.Abs(point10.PixelColumn - point00.PixelColumn);
                var point01 = laserPoints.FirstOrDefault(p => p.LabelX == 0 && p.LabelY == 1);
                var pointRefYDistance = Math.Abs(point01.PixelRow - point00.PixelRow);
                var matRigidInMat2D = new HHomMat2D();

                //[1]将模板转化为正常坐标系
                matRigidInMat2D.VectorAngleToRigid(row11, col11, angle, row1[0].D, column1[0].D, angle1[0].D);
                var regionSingle = new HRegion();

                var allResultFind = new List<string[]>();
                HImage imageReduce = new HImage();
                foreach (var item in laserPoints)
                {
                    matRigidInMat2D.AffineTransPixel(item.PixelRow, item.PixelColumn, out double resultRow, out double resultColumn);
                    item.TransRow = resultRow;
                    item.TransColumn = resultColumn;

                    // The previous iteration's HALCON region and image are released before new
                    // ones are built for this point.
                    regionSingle.Dispose();
                    regionSingle.GenRectangle2(resultRow, resultColumn, 0, pointRefXDistance * 0.5, pointRefYDistance * 0.5);

                    imageReduce.Dispose();
                    imageReduce = imageLaser.ReduceDomain(regionSingle);
                    //先规定个范围，以便于更加高效的查找。
                    double angleStart, angleExtent;
                    int numLevels;
                    // Each point's model is searched from −60° over a 120° extent, that is −60° to
                    // +60°. Only one pyramid level is used, and the box is one pitch wide and high
                    // around the predicted position.
                    angleStart = new HTuple(-60).TupleRad().D;
                    angleExtent = new HTuple(120).TupleRad().D;
                    numLevels = 1;

                    imageReduce.FindShapeModel(shapeModel, angleStart,
                        angleExtent,0.5,numLevels,0.5,
                            "least_squares", 0, 0.9, out HTuple rows, out HTuple columns, out HTuple angles, out HTuple scores);
                    HTuple row2, column2;
                    // When the model is found, its first match position is converted and IsFound
                    // is set to true. When it is not found, the predicted position is converted
                    // instead and IsFound is not set.
                    if (rows.Length != 0)
                    {
                        //[3]根据转换矩阵以及矫正模板的位置，得到激光头的位置
                        (row2, column2) = CoordinateTransformer.Transform((double)rows[0].D, (double)columns[0].D);

                        item.IsFound = true;
                        item.MatchRow = rows.D;
                        item.MatchColumn = columns.D;
                    }
                    else
                    {
                        (row2, column2) = CoordinateTransformer.Transform((double)resultRow, (double)resultColumn);
                    }
                   
                    // The product's laser offsets are added after conversion, so they are in
                    // physical units, not pixels.
                    item.PhysicRow = row2.D + productInfo.LaserConfig.OffsetY;
                    item.PhysicColumn = column2.D + productInfo.LaserConfig.OffsetX;
                    var r = new string[]
                    {
                            item.PhysicColumn.ToString(),
                            item.PhysicRow.ToString(),
                            (item.LabelX + 1).ToString(),
                            (item.LabelY + 1).ToString()
                    };
                    allResultFind.Add([.. r]);
                }
                var resultList = new LaserResultLED()
                {
                    title = title,
                    result_list = allResultFind
                };

                return JsonConvert.SerializeObject(resultList);
                #endregion end
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
                Console.WriteLine(ex.ToString());
                AppLog.Error(ex.ToString());
            }
            return "Config/LaserCalibrateModel/laser_calibration.tup";
        }
        /// <summary>
        /// 激光矫正CSP
        /// </summary>
        /// <param name="imageLaser"></param>
        /// <param name="productID"></param>
        /// <param name="materialID"></param>
        /// <param name="title"></param>
        /// <param name="laserPoints"></param>
        /// <returns></returns>
        public string GetCalibrationDataCSP(HImage imageLaser, int productID, string materialID, string title, out List<LaserPoint> laserPoints)
        {
            laserPoints = [];
            var modelList = new List<HShapeModel>();
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{productID}", "Pos3");
                if (BLL.IsHost)
                    path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlgorithmConfig", materialID ?? "", "Pos3");

                #region 获取模板信息
                // Every file in the folder whose full path contains both "Template" and ".shm" is
                // loaded as a model. All loaded models are searched together below.
                var files = Directory.GetFiles(path);
                foreach (var item in files)
                {
                    if (item.Contains("Template") && item.Contains(".shm"))
                    {
                        var model = new HShapeModel();
                        model.ReadShapeModel(item);
                        modelList.Add(model);
                    }
                }
                #endregion

                var productInfo = AppCfg.Cfg.GetProduct(productID);

                // The search is limited to the axis-aligned rectangle from (Row1, Col1) to (Row2,
                // Col2) in the product's laser configuration.
                var image_reduced = imageLaser.ReduceDomain(new HRegion(productInfo.LaserConfig.Row1, productInfo.LaserConfig.Col1, 
                    productInfo.LaserConfig.Row2, productInfo.LaserConfig.Col2));

                var chipMatch = productInfo.LaserConfig.ChipMatch;
                // The angle range is given as start and end in degrees and passed as start plus
                // extent in radians. For example, −10 to 10 gives an extent of 20°. minScore is
                // stored as a percentage, so 70 becomes 0.7. NumMatches 0 asks for every match.
                image_reduced.FindShapeModels(modelList.ToArray(), new HTuple(chipMatch.angleStart).TupleRad(), new HTuple(chipMatch.angleEnd - chipMatch.angleStart).TupleRad(),
                    chipMatch.minScore / 100.0, 0, chipMatch.overLap, "least_squares", 0, chipMatch.greediness,
                    out HTuple hv_Row, out HTuple hv_Column, out HTuple hv_Angle, out HTuple hv_Score, out HTuple hv_Model);

                //通过这中方法得到排序一定是从左到右，从上到卜。
                var sortInfo = new ProductInfo();
                // The product's own pitch and laser configuration drive the sort, so grid X/Y and
                // area indices follow that product's layout.
                sortInfo.Positions.Add(new PositionInfo { id = 1, DistanceY = productInfo.LaserConfig.DistanceY, DistanceX = productInfo.LaserConfig.DistanceX });
                sortInfo.DistanceX = productInfo.LaserConfig.DistanceX;
                sortInfo.DistanceY = productInfo.LaserConfig.DistanceY;
                sortInfo.LaserConfig = productInfo.LaserConfig;
                HTuple productState = new();
                HTuple algorithmState = new();
                productState = HTuple.TupleGenConst(hv_Row.Length, 0);
                algorithmState = HTuple.TupleGenConst(hv_Column.Length, 1);
                var result = new ResultInfo
                {
                    SmallsByRow = []
                };
                var paramFile = new ParamFile();
                ImgProcUtil.SortMatchPlus(sortInfo, hv_Row, hv_Column, productState, algorithmState, ref result, paramFile, true);

                // Rows are read by key from 1 to Count, which relies on SortMatchPlus producing
                // consecutive row keys starting at 1.
                for (var rowIndex = 1; rowIndex <= result.SmallsByRow.Count; rowIndex++)
                {
                    var rowInfo = result.SmallsByRow[rowIndex];
                    foreach (var smallInfo in rowInfo.SmallInfos)
                    {
                        // Each point is matched to the laser area with the same area indices.
                        // Points without a matching area are logged and left out of the output.
                        var laserArea = productInfo.LaserConfig.LaserAreas.FirstOrDefault(it =>
                             it.AreaIndexX == smallInfo.RegionX && it.AreaIndexY == smallInfo.RegionY);

                        if (laserArea == null)
                        {
                            Logger.LogError("未找到对应区域ID");
                            continue;
                        }

                        // The local grid label becomes a global label by adding the chip counts of
                        // the areas before this one in the same line. For example, areas (0,0)
                        // with ChipNumX 5 and (1,0) with ChipNumX 4 give a point in area (2,0)
                        // with local X 3 the label X 3 + 9 = 12.
                        int addCol = productInfo.LaserConfig.LaserAreas.Where(p => p.AreaIndexY == laserArea.AreaIndexY && p.AreaIndexX < laserArea.AreaIndexX).Sum(p => p.ChipNumX);
                        int addRow = productInfo.LaserConfig.LaserAreas.Where(p => p.AreaIndexX == laserArea.AreaIndexX && p.AreaIndexY < laserArea.AreaIndexY).Sum(p => p.ChipNumY);
                        // Uses the transformer loaded by an Initialize method. If neither has
                        // succeeded, this dereference throws and the method ends in the catch
                        // path.
                        var (row,column) = CoordinateTransformer.Transform(smallInfo.Row, smallInfo.Column);

                        laserPoints.Add(new LaserPoint
                        {
                            LabelX = (int)smallInfo.X + addCol,
                            LabelY = (int)smallInfo.Y + addRow,
                            PixelRow = smallInfo.Row,
                            PixelColumn = smallInfo.Column,
                            TransRow = smallInfo.Row,
                            TransColumn = smallInfo.Column,
                            MatchRow = smallInfo.Row,
                            MatchColumn = smallInfo.Column,
                            PhysicRow = row + productInfo.LaserConfig.OffsetY,
                            PhysicColumn = column + productInfo.LaserConfig.OffsetX,
                            IsFound = !smallInfo.IsFill
                        });
                    }
                }

                // Output uses the same four-field, 1-based layout as GetCalibrationData, so
                // consumers can read both results the same way.
                var allResultFind = new List<string[]>();
                foreach (var item in laserPoints)
                {
                    var r = new string[]
                    {
                            item.PhysicColumn.ToString(),
                            item.PhysicRow.ToString(),
                            (item.LabelX + 1).ToString(),
                            (item.LabelY + 1).ToString()
                    };
                    allResultFind.Add([.. r]);
                }

                var resultList = new LaserResultLED()
                {
                    title = title,
                    result_list = allResultFind
                };

                return JsonConvert.SerializeObject(resultList);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
                Console.WriteLine(ex.ToString());
                AppLog.Error(ex.ToString());
            }
            return "Config/LaserCalibrateModel/laser_calibration.tup";
        }
        #endregion
    }
}
