// Stand-in for the HALCON .NET library (HalconDotNet), written from the project's callers in plain C#.
// Bmp: the image file format of the stand-in, Windows BMP (8-bit with palette, 24-bit colour), read and written.
using System;
using System.IO;

namespace HalconDotNet
{
    internal static class Bmp
    {
        /// <summary>Reads an uncompressed 8-bit (palette) or 24-bit BMP. Grey palettes give 1 channel, else R,G,B.</summary>
        public static ImageData Read(string fileName)
        {
            if (!File.Exists(fileName)) throw new HOperatorException("cannot open image file " + fileName);
            byte[] f = File.ReadAllBytes(fileName);
            if (f.Length < 54 || f[0] != 'B' || f[1] != 'M') throw new HOperatorException("not a BMP file: " + fileName);
            int offset = BitConverter.ToInt32(f, 10);
            int dibSize = BitConverter.ToInt32(f, 14);
            int width = BitConverter.ToInt32(f, 18);
            int rawHeight = BitConverter.ToInt32(f, 22);
            int bpp = BitConverter.ToUInt16(f, 28);
            int compression = BitConverter.ToInt32(f, 30);
            // This reader takes only uncompressed 8-bit palette and 24-bit BMP files and throws
            // HOperatorException for anything else, whereas HALCON's read_image also reads other
            // file formats such as TIFF, PNG and JPEG.
            if (compression != 0 || (bpp != 8 && bpp != 24)) throw new HOperatorException("unsupported BMP format: " + fileName);
            bool topDown = rawHeight < 0;
            int height = Math.Abs(rawHeight);
            int stride = (width * bpp + 31) / 32 * 4;
            if (bpp == 24)
            {
                var img = ImageData.Blank(width, height, 3);
                for (int r = 0; r < height; r++)
                {
                    int src = offset + (topDown ? r : height - 1 - r) * stride;
                    for (int c = 0; c < width; c++)
                    {
                        int s = src + 3 * c, d = r * width + c;
                        img.Channels[2][d] = f[s];
                        img.Channels[1][d] = f[s + 1];
                        img.Channels[0][d] = f[s + 2];
                    }
                }
                return img;
            }
            int colours = BitConverter.ToInt32(f, 46);
            if (colours == 0) colours = 256;
            int pal = 14 + dibSize;
            var pr = new byte[256]; var pg = new byte[256]; var pb = new byte[256];
            bool grey = true;
            for (int i = 0; i < Math.Min(colours, 256); i++)
            {
                pb[i] = f[pal + 4 * i]; pg[i] = f[pal + 4 * i + 1]; pr[i] = f[pal + 4 * i + 2];
                grey &= pr[i] == pg[i] && pg[i] == pb[i];
            }
            var res = ImageData.Blank(width, height, grey ? 1 : 3);
            for (int r = 0; r < height; r++)
            {
                int src = offset + (topDown ? r : height - 1 - r) * stride;
                for (int c = 0; c < width; c++)
                {
                    byte idx = f[src + c];
                    int d = r * width + c;
                    res.Channels[0][d] = pr[idx];
                    if (!grey)
                    {
                        res.Channels[1][d] = pg[idx];
                        res.Channels[2][d] = pb[idx];
                    }
                }
            }
            return res;
        }

        /// <summary>Writes a 1-channel image as 8-bit grey with palette, a 3-channel one as 24-bit, bottom-up.
        /// Pixels outside the domain get fillColor (grey, or 0xRRGGBB for colour).</summary>
        public static void Write(string fileName, ImageData img, int fillColor)
        {
            int w = img.Width, h = img.Height;
            bool colour = img.Channels.Length >= 3;
            int bpp = colour ? 24 : 8;
            int stride = (w * bpp + 31) / 32 * 4;
            int palSize = colour ? 0 : 1024;
            int offset = 54 + palSize;
            var f = new byte[offset + stride * h];
            f[0] = (byte)'B'; f[1] = (byte)'M';
            BitConverter.GetBytes(f.Length).CopyTo(f, 2);
            BitConverter.GetBytes(offset).CopyTo(f, 10);
            BitConverter.GetBytes(40).CopyTo(f, 14);
            BitConverter.GetBytes(w).CopyTo(f, 18);
            BitConverter.GetBytes(h).CopyTo(f, 22);
            BitConverter.GetBytes((ushort)1).CopyTo(f, 26);
            BitConverter.GetBytes((ushort)bpp).CopyTo(f, 28);
            BitConverter.GetBytes(stride * h).CopyTo(f, 34);
            BitConverter.GetBytes(2835).CopyTo(f, 38);
            BitConverter.GetBytes(2835).CopyTo(f, 42);
            if (!colour)
            {
                BitConverter.GetBytes(256).CopyTo(f, 46);
                for (int i = 0; i < 256; i++)
                {
                    f[54 + 4 * i] = f[55 + 4 * i] = f[56 + 4 * i] = (byte)i;
                }
            }
            bool fill = fillColor >= 0;
            var inDomain = new bool[w * h];
            foreach (var run in img.ClippedDomain().Runs)
                for (int c = run.C0; c <= run.C1; c++) inDomain[run.Row * w + c] = true;
            byte fr = (byte)((fillColor >> 16) & 255), fg = (byte)((fillColor >> 8) & 255), fb = (byte)(fillColor & 255);
            for (int r = 0; r < h; r++)
            {
                int dst = offset + (h - 1 - r) * stride;
                for (int c = 0; c < w; c++)
                {
                    int s = r * w + c;
                    bool keep = inDomain[s] || !fill;
                    if (colour)
                    {
                        f[dst + 3 * c] = keep ? img.Channels[2][s] : fb;
                        f[dst + 3 * c + 1] = keep ? img.Channels[1][s] : fg;
                        f[dst + 3 * c + 2] = keep ? img.Channels[0][s] : fr;
                    }
                    else
                    {
                        f[dst + c] = keep ? img.Channels[0][s] : (byte)Math.Min(255, fillColor);
                    }
                }
            }
            File.WriteAllBytes(fileName, f);
        }
    }
}
