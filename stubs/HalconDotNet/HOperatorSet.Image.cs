// Stand-in for the HALCON .NET library (HalconDotNet), written from the project's callers in plain C#.
// HOperatorSet: the image operators in HALCON's procedural form.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        public static void ReduceDomain(HObject image, HObject region, out HObject imageReduced)
        {
            imageReduced = new HImage(image).ReduceDomain(new HRegion(region));
        }

        public static void MedianRect(HObject image, out HObject imageMedian, HTuple maskWidth, HTuple maskHeight)
        {
            imageMedian = new HImage(image).MedianRect((int)maskWidth, (int)maskHeight);
        }

        public static void Decompose3(HObject multiChannelImage, out HObject image1, out HObject image2, out HObject image3)
        {
            var imgs = multiChannelImage.Images().ToList();
            if (imgs.Count == 0 || imgs.Any(i => i.Channels.Length < 3)) throw new HOperatorException("Decompose3: the image needs 3 channels");
            image1 = Channel(imgs, 0);
            image2 = Channel(imgs, 1);
            image3 = Channel(imgs, 2);
        }

        private static HImage Channel(List<ImageData> imgs, int ch)
            => new HImage(imgs.Select(i => (object)new ImageData(i.Width, i.Height, new[] { (byte[])i.Channels[ch].Clone() }, i.Domain)).ToList());

        public static void TransFromRgb(HObject imageRed, HObject imageGreen, HObject imageBlue, out HObject imageResult1, out HObject imageResult2, out HObject imageResult3, HTuple colorSpace)
        {
            // Any colour space other than "hsv" throws in this stub, whereas HALCON's
            // trans_from_rgb also converts to other spaces such as "hsi", "yiq" and "cielab".
            if (colorSpace.S != "hsv") throw new HOperatorException("TransFromRgb: only hsv is supported");
            ImageData r = imageRed.Image, g = imageGreen.Image, b = imageBlue.Image;
            if (g.Width != r.Width || b.Width != r.Width || g.Height != r.Height || b.Height != r.Height)
                throw new HOperatorException("TransFromRgb: image sizes differ");
            int n = r.Width * r.Height;
            var hp = new byte[n];
            var sp = new byte[n];
            var vp = new byte[n];
            byte[] rp = r.Channels[0], gp = g.Channels[0], bp = b.Channels[0];
            for (int i = 0; i < n; i++)
            {
                int R = rp[i], G = gp[i], B = bp[i];
                int max = Math.Max(R, Math.Max(G, B)), min = Math.Min(R, Math.Min(G, B));
                vp[i] = (byte)max;
                if (max == 0 || max == min) continue;
                double d = max - min;
                sp[i] = HImage.ToByte(255.0 * d / max);
                double h = R == max ? (G - B) / d : G == max ? 2 + (B - R) / d : 4 + (R - G) / d;
                if (h < 0) h += 6;
                int hb = (int)Math.Round(h / 6 * 255, MidpointRounding.AwayFromZero);
                hp[i] = (byte)(hb >= 255 ? 0 : hb);
            }
            var dom = r.Domain.Intersect(g.Domain).Intersect(b.Domain);
            imageResult1 = new HImage(new object[] { new ImageData(r.Width, r.Height, new[] { hp }, dom) });
            imageResult2 = new HImage(new object[] { new ImageData(r.Width, r.Height, new[] { sp }, dom) });
            imageResult3 = new HImage(new object[] { new ImageData(r.Width, r.Height, new[] { vp }, dom) });
        }

        public static void SubImage(HObject imageMinuend, HObject imageSubtrahend, out HObject imageSub, HTuple mult, HTuple add)
        {
            double m = mult, a = add;
            ImageData s = imageSubtrahend.Image;
            imageSub = new HImage(imageMinuend.Images().Select(img =>
            {
                if (img.Width != s.Width || img.Height != s.Height || img.Channels.Length != s.Channels.Length)
                    throw new HOperatorException("SubImage: images differ in size or channels");
                var res = img.Copy();
                res.Domain = img.Domain.Intersect(s.Domain);
                var dom = res.ClippedDomain();
                for (int ch = 0; ch < res.Channels.Length; ch++)
                {
                    byte[] p1 = img.Channels[ch], p2 = s.Channels[ch], d = res.Channels[ch];
                    foreach (var run in dom.Runs)
                        for (int c = run.C0; c <= run.C1; c++)
                        {
                            int i = run.Row * img.Width + c;
                            d[i] = HImage.ToByte((p1[i] - p2[i]) * m + a);
                        }
                }
                return (object)res;
            }).ToList());
        }

        public static void Threshold(HObject image, out HObject region, HTuple minGray, HTuple maxGray)
        {
            region = new HImage(image).Threshold(minGray, maxGray);
        }

        public static void MeanImage(HObject image, out HObject imageMean, HTuple maskWidth, HTuple maskHeight)
        {
            imageMean = new HImage(image).MeanImage((int)maskWidth, (int)maskHeight);
        }
    }
}
