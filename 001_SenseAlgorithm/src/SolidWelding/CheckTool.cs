/*
 * Checks two kinds of calibration plate in camera images, each passed as a raw byte buffer that is
 * pinned and wrapped as a HALCON image. CheckStd finds one bright square of a checkerboard plate
 * and measures edge points near its left and right sides. It fits a line through the left-side
 * points and reports each right-side point's distance to it, passing only when every distance is
 * within 2 pixels of the expected side length. CheckLaserPoint needs init to have stored a shape
 * model, an anchor region and the model's reference point. It locates the model, builds a grid of
 * target circles from the anchors and measures how far each of four bright marks lies from that
 * grid. Both methods log and return false on failure, and put into dis whatever distances they
 * computed.
 */
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using HalconDotNet;
using System.Runtime.InteropServices;
using Sense.Algorithm.Comm;

namespace Sense.Algorithm.SolidWelding
{
    public class CheckTool
    {
        /// <summary>
        /// Shape model searched for in CheckLaserPoint. init stores a clone, which this class owns
        /// and disposes on the next successful init.
        /// </summary>
        private HShapeModel laserModel = null;
        /// <summary>
        /// Anchor region in model coordinates. CheckLaserPoint maps it into the image with the
        /// rigid transform from the model match and requires it to split into exactly three
        /// connected parts.
        /// </summary>
        private HRegion laserPoint = null;
        /// <summary>
        /// modelRow and modelCol are the model's reference point. The match transform starts from
        /// this point at angle 0, so they must be in the same coordinates as laserPoint.
        /// </summary>
        private double modelRow;
        private double modelCol;
        /// <summary>
        /// Stores clones of the model and region, so callers may dispose their own copies
        /// afterwards. If either argument is null the previous model, region and reference point
        /// stay in place and the method returns false.
        /// </summary>
        public bool init(HShapeModel model, HRegion pointRegion, double row, double col)
        {
            bool result = true;
            if (model != null && pointRegion != null)
            {
                // Disposing before replacing frees the previous native handles when init is called
                // again.
                laserModel?.Dispose();
                laserModel = model.Clone();
                laserPoint?.Dispose();
                laserPoint = pointRegion.Clone();
                this.modelRow = row;
                this.modelCol = col;
            }
            else
            {
                result = false;
                AppLog.Info("激光标准片模型或区域有误");
            }
            return result;
        }
        /// <summary>
        /// pixLenth is the expected side of one square in pixels. It sets both the area window used
        /// to pick a square and the pass band for the measured distances. The method returns false,
        /// with dis possibly empty, when no square matches or any step throws.
        /// </summary>
        public bool CheckStd(byte[] image_byte, int channels, int image_width, int image_height, double pixLenth, out List<double> dis)
        {
            dis = new List<double>();
            bool result = true;
            HImage hImage = new HImage();
            HRegion hRegionThd = new HRegion();
            HRegion BlobRegion = new HRegion();
            HRegion hRegTile = new HRegion();
            HRegion hRegTileCirle = new HRegion();

            HImage hImgDraw = new HImage();
            hImgDraw.GenEmptyObj();
            // The buffer stays pinned until the finally block frees the handle, so the pointer
            // given to the image constructors stays valid on every path, including early returns.
            GCHandle newcamParamH = GCHandle.Alloc(image_byte, GCHandleType.Pinned);
            try
            {
                IntPtr ptr1 = (IntPtr)newcamParamH.AddrOfPinnedObject();
                // Any channel count other than 1 is read as interleaved 8-bit BGR data.
                if (channels == 1)
                {
                    hImgDraw.GenImage1("byte", image_width, image_height, ptr1);
                }
                else
                {
                    Mat matsrc = Mat.FromPixelData(image_width, image_height, MatType.CV_8UC3, ptr1, 0);
                    hImgDraw.GenImageInterleaved(matsrc.Data, "bgr", image_width, image_height, -1, "byte", image_width, image_height, 0, 0, -1, 0);
                    matsrc.Dispose();
                }

                double pixArea = pixLenth * pixLenth;
                hImage?.Dispose();
                hImage = hImgDraw.Rgb1ToGray();
                hRegionThd?.Dispose();
                // Bright pixels (128 and up) form the squares. An opening with radius 9 removes
                // specks and bridges narrower than that circle, so that Connection can separate
                // neighbouring squares.
                hRegionThd = hImage.Threshold(128, 255);
                BlobRegion?.Dispose();
                BlobRegion = hRegionThd.OpeningCircle(9);
                hRegTile?.Dispose();
                hRegTile = BlobRegion.Connection();
                hRegionThd?.Dispose();
                // With pixLenth 100, pixArea is 10000 and only blobs of 8000 to 12000 pixels are
                // kept as candidate squares.
                hRegionThd = hRegTile.SelectShape("area", "and", pixArea * 0.8, pixArea * 1.2);
                int count = hRegionThd.CountObj();

                if (count > 0)
                {
                    // HALCON object indices start at 1, so this takes the first square that passed
                    // the area filter.
                    hRegTileCirle = hRegionThd.SelectObj(1);
                }
                else
                {
                    result = false;
                    AppLog.Info("棋盘格标准片提取格子失败");
                    return result;
                }

                // len1Mitem is the half-length of the square's smallest enclosing rectangle. The
                // measuring windows below are axis-aligned and centred at the square's centre
                // column plus or minus this half-length.
                hRegTileCirle.SmallestRectangle2(out double rowMitem, out double colMitem, out double phiMitem, out double len1Mitem, out double len2Mitem);
                // trow is a tenth of the half-length. For i from 2 to 17 the offset trow*(i-10)
                // runs from -0.8 to +0.7 half-lengths, giving 16 measuring rows across the square.
                double trow = len1Mitem / 10;
                HMeasure measureRect = new HMeasure();
                hImgDraw.GetImageSize(out int width, out int height);
                HTuple rowedgeDownUp = new HTuple();
                HTuple columnedgeDownUp = new HTuple();
                for (int i = 2; i < 18; i++)
                {
                    // Angle 0 makes the profile run along the columns, and half-lengths 150 and 50
                    // give a 300 by 100 pixel window on the right side. Only the first edge in
                    // each window is kept, and a row where MeasurePos finds nothing adds no point.
                    measureRect.GenMeasureRectangle2(rowMitem + trow * (i - 10), colMitem + len1Mitem, 0, 150, 50, width, height, "nearest_neighbor");
                    measureRect.MeasurePos(hImage, 1, 30, "all", "all", out HTuple tmp1, out HTuple tmp2, out HTuple tmp4, out HTuple tmp21);
                    if (tmp1.TupleLength() > 0)
                    {
                        rowedgeDownUp.Append(tmp1[0]);
                        columnedgeDownUp.Append(tmp2[0]);
                    }
                    tmp1?.Dispose();
                    tmp2?.Dispose();
                    tmp4?.Dispose();
                    tmp21?.Dispose();
                }

                HTuple rowedgeUpDown = new HTuple();
                HTuple columnedgeUpDown = new HTuple();
                for (int i = 2; i < 18; i++)
                {
                    // Same scan centred on the left side; these points define the reference line.
                    measureRect.GenMeasureRectangle2(rowMitem + trow * (i - 10), colMitem - len1Mitem, 0, 150, 50, width, height, "nearest_neighbor");
                    measureRect.MeasurePos(hImage, 1, 30, "all", "all", out HTuple tmp1, out HTuple tmp2, out HTuple tmp4, out HTuple tmp21);
                    if (tmp1.TupleLength() > 0)
                    {
                        rowedgeUpDown.Append(tmp1[0]);
                        columnedgeUpDown.Append(tmp2[0]);
                    }
                    tmp1?.Dispose();
                    tmp2?.Dispose();
                    tmp4?.Dispose();
                    tmp21?.Dispose();

                }
                measureRect?.Dispose();

                HXLDCont contour = new HXLDCont();
                // A Tukey-weighted line is fitted to the left-side points. DistancePl then returns
                // one distance per right-side point, so dis gets as many entries as right-side
                // edges were found.
                contour.GenContourPolygonXld(rowedgeUpDown, columnedgeUpDown);
                contour.FitLineContourXld("tukey", -1, 0, 5, 2, out HTuple rowBeginDownUp, out HTuple colBeginDownUp, out HTuple rowEndDownUp, out HTuple colEndDownUp, out HTuple nrDownUp, out HTuple ndDownUp, out HTuple distDownUp);
                HOperatorSet.DistancePl(rowedgeDownUp, columnedgeDownUp, rowBeginDownUp, colBeginDownUp, rowEndDownUp, colEndDownUp, out HTuple distance);
                for (int i = 0; i < distance.TupleLength(); i++)
                {
                    dis.Add(distance[i].D);
                    // With pixLenth 100, distances from 98 to 102 inclusive pass. One distance
                    // outside that band fails the check, but every distance is still returned in
                    // dis.
                    if (distance[i].D > pixLenth + 2 || distance[i].D < pixLenth - 2)
                    {
                        result = false;
                    }
                }
                contour?.Dispose();
                rowedgeUpDown?.Dispose();
                columnedgeUpDown?.Dispose();
                rowedgeDownUp?.Dispose();
                columnedgeDownUp?.Dispose();
            }
            catch (Exception e)
            {
                result = false;
                AppLog.Error("计算棋盘格标准片出错" + e.ToString());
            }
            finally
            {
                // Freeing the pin here covers the early return and the exception path as well as
                // the normal exit.
                newcamParamH.Free();
                hImgDraw?.Dispose();
                hImage?.Dispose();
                hRegionThd?.Dispose();
                BlobRegion?.Dispose();
                hRegTile?.Dispose();
                hRegTileCirle?.Dispose();
            }
            return result;
        }

        /// <summary>
        /// The laser-point check. Setting up the model with init is required first, otherwise the
        /// check fails at once. An exception is logged and fails the check.
        /// </summary>
        public bool CheckLaserPoint(byte[] image_byte, int channels, int image_width, int image_height, out List<double> dis)
        {
            bool result = true;
            dis = new List<double>();
            HImage hImage = new HImage();
            HRegion hRegionThd = new HRegion();
            HRegion hRegionOpening = new HRegion();
            HRegion hRegTile = new HRegion();
            HRegion regionFillup = new HRegion();
            HRegion regOrigin = new HRegion();
            HImage imgReduced = new HImage();
            HImage hImgDraw = new HImage();
            hImgDraw.GenEmptyObj();
            GCHandle newcamParamH = GCHandle.Alloc(image_byte, GCHandleType.Pinned);
            try
            {
                if (laserModel == null || laserPoint == null || hImgDraw == null)
                {
                    result = false;
                    AppLog.Info("标准片检测程序 输入有误");
                    return result;
                }
                IntPtr ptr1 = (IntPtr)newcamParamH.AddrOfPinnedObject();
                if (channels == 1)
                {
                    hImgDraw.GenImage1("byte", image_width, image_height, ptr1);
                }
                else
                {
                    Mat matsrc = Mat.FromPixelData(image_height, image_height, MatType.CV_8UC3, ptr1, 0);
                    hImgDraw.GenImageInterleaved(matsrc.Data, "bgr", image_width, image_height, -1, "byte", image_width, image_height, 0, 0, -1, 0);
                    matsrc.Dispose();
                }
                hImage?.Dispose();
                hImage = hImgDraw.Rgb1ToGray();
                hRegionThd?.Dispose();
                // Dark pixels (0 to 60) are eroded with a radius-50 circle so only broad dark
                // areas survive. The largest of these, with its holes filled, is taken as the
                // plate and limits the next threshold.
                hRegionThd = hImage.Threshold(0, 60);
                hRegionOpening?.Dispose();
                hRegionOpening = hRegionThd.ErosionCircle(50);
                hRegTile?.Dispose();
                hRegTile = hRegionOpening.Connection();
                hRegionOpening?.Dispose();
                hRegionOpening = hRegTile.SelectShapeStd("max_area", 70);
                hRegTile?.Dispose();
                hRegTile = hRegionOpening.FillUp();
                imgReduced?.Dispose();
                imgReduced = hImage.ReduceDomain(hRegTile);
                hRegionThd?.Dispose();
                // Inside the plate, bright blobs of 10000 to 90000 pixels are taken as laser
                // marks. Filling their holes before splitting again keeps each mark a single
                // region.
                hRegionThd = imgReduced.Threshold(70, 255);
                
                hRegionOpening?.Dispose();
                hRegionOpening = hRegionThd.Connection();
                hRegTile?.Dispose();
                hRegTile = hRegionOpening.SelectShape("area", "and", 10000, 90000);
                regionFillup?.Dispose();
                regionFillup = hRegTile.FillUp();
                hRegionOpening?.Dispose();
                hRegionOpening = regionFillup.Connection();
                hRegTile?.Dispose();
                hRegTile = hRegionOpening;
                // This HalconDotNet overload returns the areas and writes each region's centre row
                // and column to its out arguments. So AreaUP holds rows and onedgerow holds
                // columns, which is how DistancePr uses them below.
                hRegTile.AreaCenter(out HTuple AreaUP, out HTuple onedgerow);
                // Exactly four marks are required; any other count fails the check before the
                // model search.
                if (AreaUP.TupleLength() == 4)
                {
                    // A single match is searched for within -0.4 to +0.4 rad of the model
                    // orientation, with a minimum score of 0.5. When nothing is found, row is
                    // empty.
                    laserModel.FindShapeModel(hImage, -0.4, 0.8, 0.5, 1, 0.5, "least_squares", 0, 0.9, out HTuple row, out HTuple col, out HTuple angle, out HTuple score);
                    if (row.TupleLength() > 0)
                    {
                        HHomMat2D homMat2D = new HHomMat2D();
                        // Rigid transform from the model reference point at angle 0 to the found
                        // position and angle; it carries laserPoint into image coordinates.
                        homMat2D.VectorAngleToRigid(modelRow, modelCol, 0, row[0].D, col[0].D, angle[0].D);
                        HRegion regionAffine = homMat2D.AffineTransRegion(laserPoint, "nearest_neighbor");
                        hRegionOpening?.Dispose();
                        hRegionOpening = regionAffine.Connection();
                        int count = hRegionOpening.CountObj();
                        if (count != 3)
                        {
                            result = false;
                            AppLog.Info("激光标准片激光锚点制作有误");
                        }
                        else
                        {
                            // Same overload: Area receives the rows and Row the columns of the
                            // three anchor centres.
                            hRegionOpening.AreaCenter(out HTuple Area, out HTuple Row);
                            // indices[2] is the anchor with the largest column and indicesDeg[2]
                            // the one with the largest row. Because indices 0+1+2 sum to 3,
                            // baseSortInt is the remaining anchor when those two differ. Example:
                            // largest column at 2 and largest row at 0 give base 1.
                            HTuple indices = Row.TupleSortIndex();
                            HTuple indicesDeg = Area.TupleSortIndex();
                            int baseSortInt = 3 - indices[2].I - indicesDeg[2].I;
                            // affine1 and affine2 are pure translations, with angle 0 at both
                            // ends, from the base anchor to the midpoint towards the
                            // largest-column or largest-row anchor. Each step is therefore half
                            // the anchor spacing: a base at (100,100) and a column anchor at
                            // (100,300) give a shift of (0,100). The inverses step the other way.
                            HHomMat2D affine1 = new HHomMat2D();
                            affine1.VectorAngleToRigid(
                                Area[baseSortInt].D, Row[baseSortInt].D, 0,
                                (Area[indices[2].I].D + Area[baseSortInt].D) / 2,
                                (Row[indices[2].I].D + Row[baseSortInt].D) / 2, 0);
                            HHomMat2D affine1Invert = affine1.HomMat2dInvert();
                            HHomMat2D affine2 = new HHomMat2D();
                            affine2.VectorAngleToRigid(
                                Area[baseSortInt].D, Row[baseSortInt].D, 0,
                                (Area[indicesDeg[2].I].D + Area[baseSortInt].D) / 2,
                                (Row[indicesDeg[2].I].D + Row[baseSortInt].D) / 2, 0);
                            HHomMat2D affine2Invert = affine2.HomMat2dInvert();
                            /*
                             平移模版制作测试区域1
                             逆平移模版制作测试区域2
                             制作二区域的并集并返回
                             上述过程循环5次获得20个检测区域
                             */
                            #region 平移并逆平移模版
                            HRegion Region = new HRegion();
                            Region.GenEmptyRegion();
                            HRegion regionTile = new HRegion();
                            // Seed circle of radius 10 on the base anchor.
                            regionTile.GenCircle(Area[baseSortInt].D, Row[baseSortInt].D, 10);
                            HRegion regionTmp = Region.ConcatObj(regionTile);
                            Region?.Dispose();
                            Region = regionTmp.Clone();
                            HRegion reg1 = regionTile.Clone();
                            HRegion reg2 = regionTile.Clone();
                            // Five steps each way along affine1 yield 11 circles on one line, at
                            // the base plus k half-steps for k from -5 to 5.
                            for (int i = 0; i < 5; i++)
                            {
                                // Each pass disposes the region it moves on from.
                                HRegion prev1 = reg1, prev2 = reg2;
                                reg1 = affine1.AffineTransRegion(reg1, "nearest_neighbor");
                                reg2 = affine1Invert.AffineTransRegion(reg2, "nearest_neighbor");
                                prev1.Dispose();
                                prev2.Dispose();
                                regionTmp?.Dispose();
                                regionTmp = Region.ConcatObj(reg1);
                                Region?.Dispose();
                                Region = regionTmp.ConcatObj(reg2);
                            }
                            reg1?.Dispose();
                            reg2?.Dispose();

                            regOrigin?.Dispose();
                            regOrigin = Region.Union1();
                            reg1 = regOrigin.Clone();
                            reg2 = regOrigin.Clone();
                            // Region still holds the first line. Adding that line's union shifted
                            // five times each way along affine2, then uniting, gives an 11 by 11
                            // grid of 121 circle positions.
                            for (int i = 0; i < 5; i++)
                            {
                                HRegion prev1 = reg1, prev2 = reg2;
                                reg1 = affine2Invert.AffineTransRegion(reg1, "nearest_neighbor");
                                reg2 = affine2.AffineTransRegion(reg2, "nearest_neighbor");
                                prev1.Dispose();
                                prev2.Dispose();
                                regionTmp?.Dispose();
                                regionTmp = Region.ConcatObj(reg1);
                                Region?.Dispose();
                                Region = regionTmp.ConcatObj(reg2);
                            }
                            reg1?.Dispose();
                            reg2?.Dispose();
                            regOrigin?.Dispose();
                            regOrigin = Region.Union1();
                            Region.Dispose();
                            regionTmp.Dispose();
                            regionTile.Dispose();
                            #endregion
                            #region 填充
                            // The grid is painted at 255 onto a gray copy of the input and saved
                            // as a BMP file; regOrigin itself is not changed.
                            HImage imgUnited = hImgDraw.Rgb1ToGray();
                            HImage imgLaser = imgUnited.PaintRegion(regOrigin, new HTuple(255), "fill");
                            try
                            {
                                imgLaser.WriteImage("bmp", 0, "D:\\point.bmp");
                            }
                            catch (Exception e)
                            {
                                // The picture is only a record; a failed write does not stop the check.
                                AppLog.Info(e.ToString());
                            }
                            imgLaser.Dispose();
                            imgUnited.Dispose();
                            #endregion
                            // For each of the four mark centres, DistancePr gives its minimum
                            // distance to the united grid, which is zero when the centre lies
                            // inside a circle.
                            regOrigin.DistancePr(AreaUP, onedgerow, out HTuple distance, out HTuple indicesDis);
                            // One mark farther than 200 pixels from every grid circle fails the
                            // check. All four distances are still put in dis.
                            if (distance.TupleMax() > 200)
                            {
                                result = false;
                                AppLog.Info("激光打标距离超限");
                            }
                            for(int i = 0;i<distance.TupleLength();i++)
                            {
                                dis.Add(distance[i].D);
                            }
                        }
                        regionAffine?.Dispose();
                    }
                    else
                    {
                        result = false;
                        AppLog.Info("激光标准片模板匹配失败");
                    }
                }
                else
                {
                    result = false;
                    AppLog.Info("激光打标提取数量不足");
                }
            }
            catch (Exception e)
            {
                result = false;
                AppLog.Info(e.ToString());
            }
            finally
            {
                newcamParamH.Free();
                hImgDraw?.Dispose();
                hImage?.Dispose();
                hRegionThd?.Dispose();
                hRegionOpening?.Dispose();
                hRegTile?.Dispose();
                regionFillup?.Dispose();
                regOrigin?.Dispose();
                imgReduced?.Dispose();
            }
            return result;
        }
    }
}
