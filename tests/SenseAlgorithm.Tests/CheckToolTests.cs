using HalconDotNet;
using Sense.Algorithm.SolidWelding;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace SenseAlgorithm.Tests
{
    public class CheckToolTests
    {
        private const int Size = 800;

        // A 600 x 600 grey checkerboard whose first and last bands are half squares, so the first
        // whole bright square (rows 50.., columns 50+square..) has a whole square on its left.
        private static byte[] Board(int square)
        {
            var img = new byte[600 * 600];
            for (int r = 0; r < 600; r++)
                for (int c = 0; c < 600; c++)
                    img[r * 600 + c] = (byte)(((r < 50 ? 0 : 1 + (r - 50) / square) + (c < 50 ? 0 : 1 + (c - 50) / square)) % 2 == 1 ? 230 : 20);
            return img;
        }

        // The laser standard: a dark square (rows and columns 100..699, moved by dr, dc) on a bright
        // background, holding bright marks of radius 60 at the given centres (also moved).
        private static byte[] Standard(int dr, int dc, params (int R, int C)[] marks)
        {
            var img = new byte[Size * Size];
            for (int r = 0; r < Size; r++)
                for (int c = 0; c < Size; c++)
                {
                    bool dark = r >= 100 + dr && r < 700 + dr && c >= 100 + dc && c < 700 + dc;
                    foreach (var m in marks)
                        if ((r - m.R - dr) * (r - m.R - dr) + (c - m.C - dc) * (c - m.C - dc) <= 3600) dark = false;
                    img[r * Size + c] = (byte)(dark ? 20 : 210);
                }
            return img;
        }

        // Marks on the 60 px grid around the anchor base (300, 300): centred on a node, or 25 px
        // from one (15 px from the edge of its radius-10 test circle). They keep 160 px from the
        // standard's edge, so the holes the erosion by 50 widens stay closed and are filled.
        private static readonly (int R, int C)[] Marks = { (300, 325), (300, 480), (465, 280), (495, 500) };

        private static HImage Image(byte[] data, int width, int height)
        {
            var h = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                var img = new HImage();
                img.GenImage1("byte", width, height, h.AddrOfPinnedObject());
                return img;
            }
            finally { h.Free(); }
        }

        // The model is the untouched standard's top-left corner, 101 x 101 around (100, 100) (or, with
        // crop 200, a plain dark patch found nowhere), saved as a .shm (grey BMP) and read back. The anchors are three discs: the base (300, 300) and one
        // step to the right and one down (or, when diagonal, one blob last both by row and column).
        private static CheckTool Taught(int step, bool diagonal = false, int at = 50)
        {
            var std = Standard(0, 0);
            var crop = new byte[101 * 101];
            for (int r = 0; r < 101; r++) Array.Copy(std, (at + r) * Size + at, crop, r * 101, 101);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".shm");
            var model = new HShapeModel();
            try
            {
                Image(crop, 101, 101).WriteImage("bmp", 0, path);
                model.ReadShapeModel(path);
            }
            finally { File.Delete(path); }
            HRegion Disc(double row, double col) { var d = new HRegion(); d.GenCircle(row, col, 3); return d; }
            var anchors = Disc(300, 300).ConcatObj(Disc(300, 300 + step)).ConcatObj(Disc(300 + step, diagonal ? 300 + 2 * step : 300));
            var tool = new CheckTool();
            Assert.True(tool.init(model, anchors.Union1(), 100, 100));
            return tool;
        }

        // CheckLaserPoint writes its debug picture to "D:\point.bmp", on Linux a file of that name
        // in the working directory.
        private static bool CheckLaserPoint(CheckTool tool, byte[] image, out List<double> dis)
        {
            try { return tool.CheckLaserPoint(image, 1, Size, Size, out dis); }
            finally { if (File.Exists("D:\\point.bmp")) File.Delete("D:\\point.bmp"); }
        }

        [Theory]
        [InlineData(100, true)]
        [InlineData(105, false)]
        public void CheckStdMeasuresTheSquareEdge(int square, bool expected)
        {
            bool ok = new CheckTool().CheckStd(Board(square), 1, 600, 600, 100, out List<double> dis);

            Assert.Equal(expected, ok);
            Assert.NotEmpty(dis);
            Assert.All(dis, d => Assert.InRange(d, square - 1, square + 1));
        }

        // The same with the debug picture's path taken by a folder, so that writing it fails.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CheckLaserPointMeasuresTheMarksFromTheMovedGrid(bool unwritable)
        {
            if (unwritable) Directory.CreateDirectory("D:\\point.bmp");
            bool ok;
            List<double> dis;
            try { ok = CheckLaserPoint(Taught(120), Standard(12, -20, Marks), out dis); }
            finally { if (unwritable) Directory.Delete("D:\\point.bmp"); }

            Assert.True(ok);
            Assert.Equal(4, dis.Count);
            double[] expected = { 15, 0, 15, 15 };
            for (int i = 0; i < 4; i++) Assert.InRange(dis[i], expected[i] - 0.6, expected[i] + 0.6);
        }

        [Fact]
        public void CheckLaserPointFailsWithoutInit()
        {
            Assert.False(CheckLaserPoint(new CheckTool(), Standard(0, 0, Marks), out List<double> dis));
            Assert.Empty(dis);
        }

        // A grid of 5 px steps reaches only 25 px around the base: the far marks lie past 200 px.
        // With three marks nothing is matched, nor with a model found nowhere. Diagonal anchors
        // leave no base anchor, and the exception fails the check.
        [Theory]
        [InlineData(10, 4, false, 4)]
        [InlineData(120, 3, false, 0)]
        [InlineData(120, 4, false, 0, 200)]
        [InlineData(120, 4, true, 0)]
        public void CheckLaserPointFails(int step, int marks, bool diagonal, int distances, int at = 50)
        {
            bool ok = CheckLaserPoint(Taught(step, diagonal, at), Standard(0, 0, Marks[..marks]), out List<double> dis);

            Assert.False(ok);
            Assert.Equal(distances, dis.Count);
        }
    }
}
