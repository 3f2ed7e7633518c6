// Stand-in for the HALCON .NET library (HalconDotNet), written from the project's callers in plain C#.
// HImage: byte images (1 or 3 channels) with a domain, and the image operators the project calls.
// Operators act on each image of the tuple; filters compute inside the domain, read the actual pixels
// outside it and mirror only at the image border.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace HalconDotNet
{
    public partial class HImage : HObject
    {
        public HImage() { }

        internal HImage(IEnumerable<object> items) : base(items) { }

        public HImage(HObject obj) : base(obj.Images().Cast<object>()) { }

        public HImage(string fileName) : base(new object[] { Bmp.Read(fileName) }) { }

        private HImage Map(Func<ImageData, ImageData> f) => new HImage(Images().Select(f).Cast<object>().ToList());

        private HRegion MapRegion(Func<ImageData, RegionData> f) => new HRegion(Images().Select(f).Cast<object>().ToList());

        public void GenImage1(string type, int width, int height, IntPtr pixelPointer)
        {
            // Only the pixel type "byte" is accepted here, unlike HALCON's gen_image1, which also
            // builds images of other pixel types such as "uint2", "int2" or "real".
            if (type != "byte") throw new HOperatorException("GenImage1: only byte images are supported");
            var plane = new byte[width * height];
            Marshal.Copy(pixelPointer, plane, 0, plane.Length);
            Items = new List<object> { new ImageData(width, height, new[] { plane }) };
        }

        public void GenImageInterleaved(IntPtr pixelPointer, string colorFormat, int originalWidth, int originalHeight, int alignment, string type, int imageWidth, int imageHeight, int startRow, int startColumn, int bitsPerChannel, int bitShift)
        {
            // Only three-letter byte formats are read here, and bitsPerChannel and bitShift are
            // ignored, unlike HALCON's gen_image_interleaved, which also takes four-byte formats
            // such as "bgrx" or "rgbx".
            if (type != "byte" || colorFormat.Length != 3) throw new HOperatorException("GenImageInterleaved: only 3-channel byte formats are supported");
            int ir = colorFormat.IndexOf('r'), ig = colorFormat.IndexOf('g'), ib = colorFormat.IndexOf('b');
            if (ir < 0 || ig < 0 || ib < 0) throw new HOperatorException("GenImageInterleaved: unknown colour format " + colorFormat);
            int stride = originalWidth * 3;
            if (alignment > 1) stride = (stride + alignment - 1) / alignment * alignment;
            var src = new byte[stride * originalHeight];
            Marshal.Copy(pixelPointer, src, 0, src.Length);
            var img = ImageData.Blank(imageWidth, imageHeight, 3);
            for (int r = 0; r < imageHeight; r++)
            {
                int s0 = (startRow + r) * stride + startColumn * 3;
                for (int c = 0; c < imageWidth; c++)
                {
                    int s = s0 + 3 * c, d = r * imageWidth + c;
                    img.Channels[0][d] = src[s + ir];
                    img.Channels[1][d] = src[s + ig];
                    img.Channels[2][d] = src[s + ib];
                }
            }
            Items = new List<object> { img };
        }

        public HImage Rgb1ToGray()
        {
            return Map(img =>
            {
                if (img.Channels.Length == 1) return img.Copy();
                var g = new byte[img.Width * img.Height];
                byte[] r = img.Channels[0], gr = img.Channels[1], b = img.Channels[2];
                for (int i = 0; i < g.Length; i++)
                    g[i] = (byte)Math.Min(255, (int)(0.299 * r[i] + 0.587 * gr[i] + 0.114 * b[i] + 0.5));
                return new ImageData(img.Width, img.Height, new[] { g }, img.Domain);
            });
        }

        /// <summary>The domain pixels (clipped to the image) for which sel(index) holds, as a region.</summary>
        private static RegionData Select(ImageData img, Func<int, bool> sel)
        {
            var runs = new List<Run>();
            int w = img.Width;
            foreach (var run in img.ClippedDomain().Runs)
            {
                int start = -1, b = run.Row * w;
                for (int c = run.C0; c <= run.C1 + 1; c++)
                {
                    bool v = c <= run.C1 && sel(b + c);
                    if (v && start < 0) start = c;
                    else if (!v && start >= 0) { runs.Add(new Run(run.Row, start, c - 1)); start = -1; }
                }
            }
            return new RegionData(runs);
        }

        public HRegion Threshold(double minGray, double maxGray)
        {
            return MapRegion(img =>
            {
                byte[] p = img.Channels[0];
                return Select(img, i => p[i] >= minGray && p[i] <= maxGray);
            });
        }

        public HImage ReduceDomain(HRegion region)
        {
            RegionData reg = region.Region;
            return Map(img => img.WithDomain(img.Domain.Intersect(reg)));
        }

        public void GetImageSize(out int width, out int height)
        {
            width = Image.Width;
            height = Image.Height;
        }

        public void GetImageSize(out HTuple width, out HTuple height)
        {
            width = new HTuple(Image.Width);
            height = new HTuple(Image.Height);
        }

        public HRegion GetDomain() => MapRegion(img => img.Domain);

        public HRegion VarThreshold(int maskWidth, int maskHeight, double stdDevScale, double absThreshold, string lightDark)
        {
            bool light = lightDark == "light";
            // Only "light" and "dark" are accepted here, unlike HALCON's var_threshold, which also
            // takes "equal" and "not_equal".
            if (!light && lightDark != "dark") throw new HOperatorException("VarThreshold: unknown lightDark " + lightDark);
            return MapRegion(img =>
            {
                var dom = img.ClippedDomain();
                var win = Window.Of(img, dom, maskWidth, maskHeight);
                if (win == null) return RegionData.Empty;
                var mean = new double[img.Width * img.Height];
                var dev = new double[img.Width * img.Height];
                byte[] p = img.Channels[0];
                win.BoxStats(img, 0, dom, (i, m, s) => { mean[i] = m; dev[i] = s; });
                return Select(img, i =>
                {
                    double v = Math.Max(stdDevScale * dev[i], absThreshold);
                    return light ? p[i] >= mean[i] + v : p[i] <= mean[i] - v;
                });
            });
        }

        public HImage PaintRegion(HRegion region, HTuple grayval, string type)
        {
            // The type argument is ignored, so "margin" fills the whole region just as "fill"
            // does, unlike HALCON's paint_region, which with "margin" paints only the region's
            // border.
            RegionData reg = region.Regions().Aggregate(RegionData.Empty, (a, b) => a.Union(b));
            double[] vals = grayval.ToDArr();
            return Map(img =>
            {
                var res = img.Copy();
                var clip = reg.Intersect(RegionData.Rectangle(0, 0, img.Height - 1, img.Width - 1));
                for (int ch = 0; ch < res.Channels.Length; ch++)
                {
                    byte v = ToByte(vals[vals.Length == 1 ? 0 : ch]);
                    foreach (var run in clip.Runs)
                        for (int c = run.C0; c <= run.C1; c++) res.Channels[ch][run.Row * img.Width + c] = v;
                }
                return res;
            });
        }

        public void WriteImage(string format, int fillColor, string fileName)
        {
            // Only "bmp" is written here, unlike HALCON's write_image, which also writes formats
            // such as "tiff", "png" and "jpeg".
            if (format != "bmp") throw new HOperatorException("WriteImage: only bmp is supported");
            Bmp.Write(fileName, Image, fillColor);
        }

        public HImage CropDomain()
        {
            return Map(img =>
            {
                var (r0, c0, r1, c1) = img.ClippedDomain().BBox();
                int w = c1 - c0 + 1, h = r1 - r0 + 1;
                if (w <= 0 || h <= 0) throw new HOperatorException("CropDomain: empty domain");
                var res = ImageData.Blank(w, h, img.Channels.Length);
                for (int ch = 0; ch < res.Channels.Length; ch++)
                    for (int r = 0; r < h; r++)
                        Array.Copy(img.Channels[ch], (r0 + r) * img.Width + c0, res.Channels[ch], r * w, w);
                return res;
            });
        }

        /// <summary>Runs a filter per channel: the result is a copy of the input whose domain pixels are set by it.</summary>
        private HImage Filter(int maskWidth, int maskHeight, Action<Window, ImageData, int, RegionData, byte[]> filter)
        {
            return Map(img =>
            {
                var res = img.Copy();
                var dom = img.ClippedDomain();
                var win = Window.Of(img, dom, maskWidth, maskHeight);
                if (win != null)
                    for (int ch = 0; ch < img.Channels.Length; ch++) filter(win, img, ch, dom, res.Channels[ch]);
                return res;
            });
        }

        public HImage MeanImage(int maskWidth, int maskHeight)
        {
            return Filter(maskWidth, maskHeight, (win, img, ch, dom, dst) =>
                win.BoxStats(img, ch, dom, (i, m, s) => dst[i] = ToByte(m)));
        }

        public HImage MedianRect(int maskWidth, int maskHeight)
        {
            return Filter(maskWidth, maskHeight, (win, img, ch, dom, dst) => win.Median(img, ch, dom, dst));
        }

        public HImage GrayErosionRect(int maskHeight, int maskWidth)
        {
            return Filter(maskWidth, maskHeight, (win, img, ch, dom, dst) => win.MinMax(img, ch, dom, dst, false));
        }

        public HImage GrayDilationRect(int maskHeight, int maskWidth)
        {
            return Filter(maskWidth, maskHeight, (win, img, ch, dom, dst) => win.MinMax(img, ch, dom, dst, true));
        }

        public HRegion DynThreshold(HImage thresholdImage, double offset, string lightDark)
        {
            bool light = lightDark == "light";
            // Only "light" and "dark" are accepted here, unlike HALCON's dyn_threshold, which also
            // takes "equal" and "not_equal".
            if (!light && lightDark != "dark") throw new HOperatorException("DynThreshold: unknown lightDark " + lightDark);
            var thr = thresholdImage.Images().ToList();
            int k = 0;
            return MapRegion(img =>
            {
                var t = thr[Math.Min(k++, thr.Count - 1)];
                if (t.Width != img.Width || t.Height != img.Height) throw new HOperatorException("DynThreshold: image sizes differ");
                byte[] o = img.Channels[0], tp = t.Channels[0];
                var common = img.WithDomain(img.Domain.Intersect(t.Domain));
                return Select(common, i => light ? o[i] >= tp[i] + offset : o[i] <= tp[i] - offset);
            });
        }

        public HTuple GetGrayval(HTuple row, HTuple column)
        {
            var img = Image;
            double[] rs = row.ToDArr(), cs = column.ToDArr();
            var res = new List<int>();
            for (int k = 0; k < rs.Length; k++)
            {
                int i = Index(img, rs[k], cs[k]);
                foreach (var plane in img.Channels) res.Add(plane[i]);
            }
            return HTuple.FromI(res);
        }

        public void SetGrayval(HTuple row, HTuple column, HTuple grayval)
        {
            var img = Image;
            double[] rs = row.ToDArr(), cs = column.ToDArr(), vs = grayval.ToDArr();
            int nch = img.Channels.Length;
            if (vs.Length != 1 && vs.Length < rs.Length * nch) throw new HOperatorException("SetGrayval: too few grey values");
            for (int k = 0; k < rs.Length; k++)
            {
                int i = Index(img, rs[k], cs[k]);
                for (int ch = 0; ch < nch; ch++) img.Channels[ch][i] = ToByte(vs[vs.Length == 1 ? 0 : k * nch + ch]);
            }
        }

        private static int Index(ImageData img, double row, double col)
        {
            int r = (int)Math.Round(row), c = (int)Math.Round(col);
            if (r < 0 || r >= img.Height || c < 0 || c >= img.Width) throw new HOperatorException("grey value access outside the image");
            return r * img.Width + c;
        }

        internal static byte ToByte(double v) => (byte)Math.Clamp(Math.Round(v, MidpointRounding.AwayFromZero), 0, 255);

        /// <summary>The pixels a rectangular filter reads for a domain: its bounding box grown by the mask,
        /// mirrored at the image border. Window of output (r, c) is rows r-Top..r-Top+MaskH-1 (same for columns).</summary>
        internal sealed class Window
        {
            public int R0, C0, BoxW, BoxH, MaskW, MaskH, Top, Left, PadW, PadH;

            public static Window Of(ImageData img, RegionData dom, int maskWidth, int maskHeight)
            {
                if (maskWidth < 1 || maskHeight < 1) throw new HOperatorException("mask size must be at least 1");
                if (dom.IsEmpty) return null;
                var (r0, c0, r1, c1) = dom.BBox();
                var w = new Window { R0 = r0, C0 = c0, BoxW = c1 - c0 + 1, BoxH = r1 - r0 + 1, MaskW = maskWidth, MaskH = maskHeight };
                w.Top = (maskHeight - 1) / 2;
                w.Left = (maskWidth - 1) / 2;
                w.PadW = w.BoxW + maskWidth - 1;
                w.PadH = w.BoxH + maskHeight - 1;
                return w;
            }

            /// <summary>The padded pixels of one channel, PadH rows of PadW.</summary>
            public byte[] Padded(ImageData img, int ch)
            {
                var p = new byte[PadW * PadH];
                var cols = new int[PadW];
                for (int j = 0; j < PadW; j++) cols[j] = Mirror(C0 - Left + j, img.Width);
                byte[] src = img.Channels[ch];
                for (int i = 0; i < PadH; i++)
                {
                    int rb = Mirror(R0 - Top + i, img.Height) * img.Width, db = i * PadW;
                    for (int j = 0; j < PadW; j++) p[db + j] = src[rb + cols[j]];
                }
                return p;
            }

            private static int Mirror(int i, int n)
            {
                if (n == 1) return 0;
                while (i < 0 || i >= n) i = i < 0 ? -i - 1 : 2 * n - i - 1;
                return i;
            }

            /// <summary>Mean and standard deviation over the mask, for each domain pixel (image index i).</summary>
            public void BoxStats(ImageData img, int ch, RegionData dom, Action<int, double, double> emit)
            {
                byte[] p = Padded(img, ch);
                int iw = PadW + 1;
                var sum = new long[iw * (PadH + 1)];
                var sq = new long[iw * (PadH + 1)];
                for (int i = 0; i < PadH; i++)
                {
                    long rs = 0, rq = 0;
                    for (int j = 0; j < PadW; j++)
                    {
                        int v = p[i * PadW + j];
                        rs += v; rq += v * v;
                        sum[(i + 1) * iw + j + 1] = sum[i * iw + j + 1] + rs;
                        sq[(i + 1) * iw + j + 1] = sq[i * iw + j + 1] + rq;
                    }
                }
                double n = (double)MaskW * MaskH;
                foreach (var run in dom.Runs)
                {
                    int i = run.Row - R0;
                    for (int c = run.C0; c <= run.C1; c++)
                    {
                        int j = c - C0;
                        int a = i * iw + j, b = i * iw + j + MaskW, d = (i + MaskH) * iw + j, e = (i + MaskH) * iw + j + MaskW;
                        double m = (sum[e] - sum[b] - sum[d] + sum[a]) / n;
                        double q = (sq[e] - sq[b] - sq[d] + sq[a]) / n;
                        emit(run.Row * img.Width + c, m, Math.Sqrt(Math.Max(0, q - m * m)));
                    }
                }
            }

            /// <summary>Rectangular minimum (max false) or maximum filter, separable with monotonic queues.</summary>
            public void MinMax(ImageData img, int ch, RegionData dom, byte[] dst, bool max)
            {
                byte[] p = Padded(img, ch);
                var h = new byte[PadH * BoxW];
                var q = new int[Math.Max(PadW, PadH)];
                for (int i = 0; i < PadH; i++) Slide(p, i * PadW, 1, BoxW, MaskW, h, i * BoxW, 1, max, q);
                var v = new byte[BoxH * BoxW];
                for (int j = 0; j < BoxW; j++) Slide(h, j, BoxW, BoxH, MaskH, v, j, BoxW, max, q);
                foreach (var run in dom.Runs)
                    for (int c = run.C0; c <= run.C1; c++) dst[run.Row * img.Width + c] = v[(run.Row - R0) * BoxW + c - C0];
            }

            /// <summary>out[k] = min/max of src[k..k+win-1] along a line, for k in 0..count-1.</summary>
            private static void Slide(byte[] src, int so, int ss, int count, int win, byte[] dst, int d0, int ds, bool max, int[] q)
            {
                int head = 0, tail = 0;
                for (int k = 0; k < count + win - 1; k++)
                {
                    byte val = src[so + k * ss];
                    while (tail > head && (max ? src[so + q[tail - 1] * ss] <= val : src[so + q[tail - 1] * ss] >= val)) tail--;
                    q[tail++] = k;
                    int o = k - win + 1;
                    if (o < 0) continue;
                    if (q[head] < o) head++;
                    dst[d0 + o * ds] = src[so + q[head] * ss];
                }
            }

            /// <summary>Rectangular median (rank n/2 of the n mask values) with a sliding histogram along each run.</summary>
            public void Median(ImageData img, int ch, RegionData dom, byte[] dst)
            {
                byte[] p = Padded(img, ch);
                var hist = new int[256];
                int rank = MaskW * MaskH / 2;
                foreach (var run in dom.Runs)
                {
                    Array.Clear(hist);
                    int i = run.Row - R0, j0 = run.C0 - C0;
                    for (int y = i; y < i + MaskH; y++)
                        for (int x = j0; x < j0 + MaskW; x++) hist[p[y * PadW + x]]++;
                    int med = 0, lt = 0;
                    while (lt + hist[med] <= rank) { lt += hist[med]; med++; }
                    for (int c = run.C0; ; c++)
                    {
                        dst[run.Row * img.Width + c] = (byte)med;
                        if (c == run.C1) break;
                        int j = c - C0;
                        for (int y = i; y < i + MaskH; y++)
                        {
                            int o = p[y * PadW + j], n = p[y * PadW + j + MaskW];
                            hist[o]--; if (o < med) lt--;
                            hist[n]++; if (n < med) lt++;
                        }
                        while (lt > rank) { med--; lt -= hist[med]; }
                        while (lt + hist[med] <= rank) { lt += hist[med]; med++; }
                    }
                }
            }
        }
    }
}
