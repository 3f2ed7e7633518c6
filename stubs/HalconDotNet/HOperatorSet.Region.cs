// Stand-in for the HALCON .NET library (HalconDotNet), written from the project's callers in plain C#.
// The region operators of HOperatorSet: each one is the HRegion member of the same name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        public static void GenEmptyObj(out HObject emptyObject)
        {
            emptyObject = new HObject();
        }

        /// <summary>The 1-based objects of any kind; throws if an index is out of range.</summary>
        public static void SelectObj(HObject objects, out HObject objectSelected, HTuple index)
        {
            objectSelected = new HObject(index.ToIArr().Select(i =>
                i >= 1 && i <= objects.Items.Count ? objects.Items[i - 1] : throw new HOperatorException("SelectObj: index out of range")));
        }

        public static void Intersection(HObject region1, HObject region2, out HObject regionIntersection)
        {
            regionIntersection = new HRegion(region1).Intersection(new HRegion(region2));
        }

        public static void OpeningCircle(HObject region, out HObject regionOpening, HTuple radius)
        {
            regionOpening = new HRegion(region).OpeningCircle(radius.D);
        }

        public static void ClosingCircle(HObject region, out HObject regionClosing, HTuple radius)
        {
            regionClosing = new HRegion(region).ClosingCircle(radius.D);
        }

        public static void ClosingRectangle1(HObject region, out HObject regionClosing, HTuple width, HTuple height)
        {
            var se = RegionOps.RectSe(width.ToIArr()[0], height.ToIArr()[0]);
            regionClosing = HRegion.Of(region.Regions().Select(r => RegionOps.Closing(r, se)));
        }

        public static void DilationCircle(HObject region, out HObject regionDilation, HTuple radius)
        {
            regionDilation = new HRegion(region).DilationCircle(radius.D);
        }

        public static void Connection(HObject region, out HObject connectedRegions)
        {
            connectedRegions = new HRegion(region).Connection();
        }

        public static void SelectShapeStd(HObject regions, out HObject selectedRegions, HTuple shape, HTuple percent)
        {
            selectedRegions = new HRegion(regions).SelectShapeStd(shape.S, percent.D);
        }

        public static void ShapeTrans(HObject region, out HObject regionTrans, HTuple type)
        {
            regionTrans = new HRegion(region).ShapeTrans(type.S);
        }

        public static void SmallestRectangle2(HObject regions, out HTuple row, out HTuple column, out HTuple phi, out HTuple length1, out HTuple length2)
        {
            new HRegion(regions).SmallestRectangle2(out row, out column, out phi, out length1, out length2);
        }

        /// <summary>One rotated rectangle per tuple element; single values are broadcast.</summary>
        public static void GenRectangle2(out HObject rectangle, HTuple row, HTuple column, HTuple phi, HTuple length1, HTuple length2)
        {
            var a = new[] { row.ToDArr(), column.ToDArr(), phi.ToDArr(), length1.ToDArr(), length2.ToDArr() };
            int n = a.Any(x => x.Length == 0) ? 0 : a.Max(x => x.Length);
            rectangle = HRegion.Of(Enumerable.Range(0, n).Select(i =>
                RegionOps.Rect2(RegionOps.At(a[0], i), RegionOps.At(a[1], i), RegionOps.At(a[2], i), RegionOps.At(a[3], i), RegionOps.At(a[4], i))));
        }

        /// <summary>Concatenation of the object tuples (any kind of object).</summary>
        public static void ConcatObj(HObject objects1, HObject objects2, out HObject objectsConcat)
        {
            objectsConcat = new HObject(objects1.Items.Concat(objects2.Items));
        }

        public static void Union2(HObject region1, HObject region2, out HObject regionUnion)
        {
            regionUnion = new HRegion(region1).Union2(new HRegion(region2));
        }

        /// <summary>Bounding box of each region, as int tuples.</summary>
        public static void SmallestRectangle1(HObject regions, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            var boxes = regions.Regions().Select(r => r.IsEmpty ? (0, 0, 0, 0) : r.BBox()).ToList();
            row1 = HTuple.FromI(boxes.Select(b => b.Item1));
            column1 = HTuple.FromI(boxes.Select(b => b.Item2));
            row2 = HTuple.FromI(boxes.Select(b => b.Item3));
            column2 = HTuple.FromI(boxes.Select(b => b.Item4));
        }

        /// <summary>One rectangle per tuple element; single values are broadcast.</summary>
        public static void GenRectangle1(out HObject rectangle, HTuple row1, HTuple column1, HTuple row2, HTuple column2)
        {
            var a = new[] { row1.ToDArr(), column1.ToDArr(), row2.ToDArr(), column2.ToDArr() };
            int n = a.Any(x => x.Length == 0) ? 0 : a.Max(x => x.Length);
            rectangle = HRegion.Of(Enumerable.Range(0, n).Select(i =>
                RegionOps.Rect1(RegionOps.At(a[0], i), RegionOps.At(a[1], i), RegionOps.At(a[2], i), RegionOps.At(a[3], i))));
        }

        public static void Difference(HObject region, HObject sub, out HObject regionDifference)
        {
            regionDifference = new HRegion(region).Difference(new HRegion(sub));
        }

        public static void SelectShape(HObject regions, out HObject selectedRegions, HTuple features, HTuple operation, HTuple min, HTuple max)
        {
            selectedRegions = new HRegion(regions).SelectShape(features.S, operation.S, min.D, max.D);
        }

        public static void Union1(HObject region, out HObject regionUnion)
        {
            regionUnion = new HRegion(region).Union1();
        }

        /// <summary>Per object; an empty input gives empty tuples.</summary>
        public static void AreaCenter(HObject regions, out HTuple area, out HTuple row, out HTuple column)
        {
            area = new HRegion(regions).AreaCenter(out row, out column);
        }

        public static void DistanceRrMin(HObject regions1, HObject regions2, out HTuple minDistance, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            minDistance = new HRegion(regions1).DistanceRrMin(new HRegion(regions2), out row1, out column1, out row2, out column2);
        }

        public static void GenRegionLine(out HObject regionLines, HTuple beginRow, HTuple beginCol, HTuple endRow, HTuple endCol)
        {
            var r = new HRegion();
            r.GenRegionLine(beginRow, beginCol, endRow, endCol);
            regionLines = r;
        }

        public static void Skeleton(HObject region, out HObject skeleton)
        {
            skeleton = new HRegion(region).Skeleton();
        }

        public static void DistancePr(HObject region, HTuple row, HTuple column, out HTuple distanceMin, out HTuple distanceMax)
        {
            new HRegion(region).DistancePr(row, column, out distanceMin, out distanceMax);
        }
    }
}
