// Stand-in for the HALCON .NET library (HalconDotNet), written from the project's callers in plain C#.
// Shape models: a .shm is the stand-in's own format, an 8-bit grey BMP of the model whose
// reference point is the image centre. Matching is normalised grey-value correlation of the
// model turned through the angle range, searched coarse to fine over an image pyramid.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace HalconDotNet
{
    public class HShapeModel : IDisposable
    {
        internal int Width, Height;
        internal byte[] Grey;

        public HShapeModel() { }

        /// <summary>Loads the model image (the first channel of the BMP).</summary>
        public void ReadShapeModel(string fileName)
        {
            var img = Bmp.Read(fileName);
            Width = img.Width;
            Height = img.Height;
            Grey = (byte[])img.Channels[0].Clone();
            pyramid = null;
        }

        public HShapeModel Clone()
        {
            return new HShapeModel { Width = Width, Height = Height, Grey = (byte[])Grey?.Clone() };
        }

        public void FindShapeModel(HImage image, double angleStart, double angleExtent, double minScore, int numMatches, double maxOverlap, string subPixel, int numLevels, double greediness, out HTuple row, out HTuple column, out HTuple angle, out HTuple score)
        {
            image.FindShapeModel(this, angleStart, angleExtent, minScore, numMatches, maxOverlap, subPixel, numLevels, greediness, out row, out column, out angle, out score);
        }

        /// <summary>
        /// The model's border (its image outline) as a closed contour around the reference point
        /// at the origin, in the coordinates of the pyramid level (1 = full resolution).
        /// </summary>
        public HXLDCont GetShapeModelContours(int level)
        {
            CheckRead();
            double f = Math.Pow(0.5, Math.Max(1, level) - 1);
            double hr = (Height - 1) / 2.0 * f, hc = (Width - 1) / 2.0 * f;
            var rows = new[] { -hr, -hr, hr, hr, -hr };
            var cols = new[] { -hc, hc, hc, -hc, -hc };
            return new HXLDCont(new List<object> { new ContData(rows, cols) });
        }

        public void Dispose() { }

        internal void CheckRead()
        {
            if (Grey == null)
            {
                throw new HOperatorException("shape model not read");
            }
        }

        // Pyramid of the model: level l averages 2^l x 2^l blocks.
        private List<ShapeMatcher.Plane> pyramid;
        private readonly object sync = new object();

        internal ShapeMatcher.Plane Level(int l)
        {
            lock (sync)
            {
                if (pyramid == null)
                {
                    pyramid = new List<ShapeMatcher.Plane> { new ShapeMatcher.Plane(Width, Height, Grey.Select(b => (float)b).ToArray()) };
                }
                while (pyramid.Count <= l) pyramid.Add(pyramid[^1].Half());
                return pyramid[l];
            }
        }
    }

    public partial class HImage
    {
        /// <summary>
        /// Matches of the model whose reference point lies in the image's domain: row, column,
        /// angle (radians, counter-clockwise) and score (0..1), best first.
        /// </summary>
        public void FindShapeModel(HShapeModel modelID, double angleStart, double angleExtent, double minScore, int numMatches, double maxOverlap, string subPixel, int numLevels, double greediness, out HTuple row, out HTuple column, out HTuple angle, out HTuple score)
        {
            modelID.CheckRead();
            var search = new ShapeMatcher(Image);
            var found = search.Find(modelID, 0, angleStart, angleExtent, minScore, numLevels);
            var sel = ShapeMatcher.Select(found, numMatches, maxOverlap, new[] { modelID });
            sel = search.SubPixel(sel, new[] { modelID }, new[] { angleStart }, new[] { angleStart + Math.Max(0, angleExtent) });
            row = HTuple.FromD(sel.Select(m => m.Row));
            column = HTuple.FromD(sel.Select(m => m.Col));
            angle = HTuple.FromD(sel.Select(m => m.Angle));
            score = HTuple.FromD(sel.Select(m => m.Score));
        }

        /// <summary>
        /// The matches of several models together, best first; model holds each match's 0-based
        /// index into modelIDs. The parameter tuples hold one value for all models or one per model.
        /// </summary>
        public void FindShapeModels(HShapeModel[] modelIDs, HTuple angleStart, HTuple angleExtent, HTuple minScore, HTuple numMatches, HTuple maxOverlap, HTuple subPixel, HTuple numLevels, HTuple greediness, out HTuple row, out HTuple column, out HTuple angle, out HTuple score, out HTuple model)
        {
            var search = new ShapeMatcher(Image);
            var found = new List<ShapeMatcher.Match>();
            var a0 = new double[modelIDs.Length];
            var a1 = new double[modelIDs.Length];
            for (int i = 0; i < modelIDs.Length; i++)
            {
                modelIDs[i].CheckRead();
                double Pick(HTuple t) => t.ToDArr()[t.Length > 1 ? i : 0];
                a0[i] = Pick(angleStart);
                a1[i] = a0[i] + Math.Max(0, Pick(angleExtent));
                found.AddRange(search.Find(modelIDs[i], i, a0[i], a1[i] - a0[i], Pick(minScore), (int)Math.Round(Pick(numLevels))));
            }
            var sel = ShapeMatcher.Select(found, (int)Math.Round(numMatches.ToDArr()[0]), maxOverlap.ToDArr()[0], modelIDs);
            sel = search.SubPixel(sel, modelIDs, a0, a1);
            row = HTuple.FromD(sel.Select(m => m.Row));
            column = HTuple.FromD(sel.Select(m => m.Col));
            angle = HTuple.FromD(sel.Select(m => m.Angle));
            score = HTuple.FromD(sel.Select(m => m.Score));
            model = HTuple.FromI(sel.Select(m => m.Model));
        }
    }

    /// <summary>
    /// Normalised grey-value correlation of a rotated model over an image pyramid: an exhaustive
    /// search at the coarsest level, then each candidate refined level by level, and a parabola
    /// fit of the peak in row, column and angle at full resolution.
    /// </summary>
    internal sealed class ShapeMatcher
    {
        internal sealed class Plane
        {
            public readonly int W, H;
            public readonly float[] V;

            public Plane(int w, int h, float[] v) { W = w; H = h; V = v; }

            public Plane Half()
            {
                int w = Math.Max(1, W / 2), h = Math.Max(1, H / 2);
                var v = new float[w * h];
                for (int r = 0; r < h; r++)
                    for (int c = 0; c < w; c++)
                    {
                        int r0 = Math.Min(2 * r, H - 1), r1 = Math.Min(2 * r + 1, H - 1);
                        int c0 = Math.Min(2 * c, W - 1), c1 = Math.Min(2 * c + 1, W - 1);
                        v[r * w + c] = 0.25f * (V[r0 * W + c0] + V[r0 * W + c1] + V[r1 * W + c0] + V[r1 * W + c1]);
                    }
                return new Plane(w, h, v);
            }
        }

        internal readonly record struct Match(double Row, double Col, double Angle, double Score, int Model);

        /// <summary>The model turned by one angle at one level: integer offsets and centred grey values.</summary>
        private sealed class Mask
        {
            public int[] Dr, Dc;
            public float[] T;
            public double Norm;
            public int MinDr, MaxDr, MinDc, MaxDc;
        }

        private readonly ImageData image;
        private readonly List<Plane> levels = new List<Plane>();
        private readonly List<bool[]> domains = new List<bool[]>();

        /// <summary>Prepares the search image: its first channel, as HALCON matches on it.</summary>
        public ShapeMatcher(ImageData img)
        {
            image = img;
            var v = new float[img.Width * img.Height];
            var ch = img.Channels[0];
            for (int i = 0; i < v.Length; i++) v[i] = ch[i];
            levels.Add(new Plane(img.Width, img.Height, v));
            var dom = new bool[img.Width * img.Height];
            foreach (var run in img.ClippedDomain().Runs)
                for (int c = run.C0; c <= run.C1; c++) dom[run.Row * img.Width + c] = true;
            domains.Add(dom);
        }

        private Plane ImageLevel(int l)
        {
            lock (levels)
            {
                while (levels.Count <= l)
                {
                    var prev = levels[^1];
                    var half = prev.Half();
                    var pd = domains[^1];
                    var dom = new bool[half.W * half.H];
                    for (int r = 0; r < prev.H; r++)
                        for (int c = 0; c < prev.W; c++)
                            if (pd[r * prev.W + c]) dom[Math.Min(r / 2, half.H - 1) * half.W + Math.Min(c / 2, half.W - 1)] = true;
                    levels.Add(half);
                    domains.Add(dom);
                }
                return levels[l];
            }
        }

        /// <summary>
        /// The selected matches refined to sub-pixel pose (each within its model's angle range
        /// [angleStart[i], angleEnd[i]]), best first.
        /// </summary>
        public List<Match> SubPixel(List<Match> sel, HShapeModel[] models, double[] angleStart, double[] angleEnd)
        {
            var res = new Match[sel.Count];
            Parallel.For(0, sel.Count, i =>
            {
                var m = sel[i];
                var model = models[m.Model];
                var (r, c, a, s) = SubPixel(model, ImageLevel(0), (int)m.Row, (int)m.Col, m.Angle, m.Score, AngleStep(model, 0), angleStart[m.Model], angleEnd[m.Model]);
                res[i] = new Match(r, c, a, s, m.Model);
            });
            return res.OrderByDescending(m => m.Score).ToList();
        }

        /// <summary>All matches of one model scoring at least minScore, at whole pixels, not yet thinned out.</summary>
        public List<Match> Find(HShapeModel model, int modelIndex, double angleStart, double angleExtent, double minScore, int numLevels)
        {
            var result = new List<Match>();
            if (model.Width > image.Width || model.Height > image.Height) return result;
            // Coarsest level: the model keeps at least 8 pixels across, at most 4 halvings.
            int top = 0;
            while (top < 4 && Math.Min(model.Width, model.Height) >> (top + 1) >= 8) top++;
            if (numLevels > 0) top = Math.Min(top, numLevels - 1);
            double angleEnd = angleStart + Math.Max(0, angleExtent);
            var masks = new ConcurrentDictionary<(int, long), Mask>();
            Mask MaskAt(int l, double a) => masks.GetOrAdd((l, (long)Math.Round(a * 1e9)), _ => BuildMask(model, l, a));

            // Exhaustive search at the top level: the best angle per position.
            var img = ImageLevel(top);
            var dom = domains[top];
            double step = AngleStep(model, top);
            int na = angleEnd > angleStart ? (int)Math.Ceiling((angleEnd - angleStart) / step) + 1 : 1;
            var angles = Enumerable.Range(0, na).Select(k => na == 1 ? angleStart : angleStart + k * (angleEnd - angleStart) / (na - 1)).ToArray();
            var topMasks = angles.Select(a => MaskAt(top, a)).ToArray();
            var best = new float[img.W * img.H];
            var bestA = new int[img.W * img.H];
            Parallel.For(0, img.H, r =>
            {
                for (int c = 0; c < img.W; c++)
                {
                    best[r * img.W + c] = -1;
                    if (!dom[r * img.W + c]) continue;
                    for (int k = 0; k < topMasks.Length; k++)
                    {
                        double s = Score(img, topMasks[k], r, c);
                        if (s > best[r * img.W + c]) { best[r * img.W + c] = (float)s; bestA[r * img.W + c] = k; }
                    }
                }
            });
            // Candidates: local maxima above a lowered threshold, as the coarse score is blurred.
            double coarseMin = Math.Max(0.05, minScore - 0.25);
            var cands = new List<(int R, int C, double A, double S)>();
            for (int r = 0; r < img.H; r++)
                for (int c = 0; c < img.W; c++)
                {
                    float s = best[r * img.W + c];
                    if (s < coarseMin) continue;
                    bool isMax = true;
                    for (int dr = -1; dr <= 1 && isMax; dr++)
                        for (int dc = -1; dc <= 1; dc++)
                        {
                            int rr = r + dr, cc = c + dc;
                            if ((dr == 0 && dc == 0) || rr < 0 || cc < 0 || rr >= img.H || cc >= img.W) continue;
                            float o = best[rr * img.W + cc];
                            if (o > s || (o == s && (dr < 0 || (dr == 0 && dc < 0)))) { isMax = false; break; }
                        }
                    if (isMax) cands.Add((r, c, angles[bestA[r * img.W + c]], s));
                }
            cands = cands.OrderByDescending(x => x.S).Take(3000).ToList();

            var refined = new Match?[cands.Count];
            Parallel.For(0, cands.Count, i =>
            {
                var (r, c, a, s) = cands[i];
                for (int l = top - 1; l >= 0; l--)
                {
                    (r, c, a, s) = Climb(ImageLevel(l), domains[l], l, 2 * r, 2 * c, a, AngleStep(model, l), angleStart, angleEnd, MaskAt);
                    if (s < coarseMin) return;
                }
                if (top == 0) (r, c, a, s) = Climb(ImageLevel(0), domains[0], 0, r, c, a, AngleStep(model, 0), angleStart, angleEnd, MaskAt);
                if (s < minScore) return;
                refined[i] = new Match(r, c, a, s, modelIndex);
            });
            result.AddRange(refined.Where(m => m.HasValue).Select(m => m.Value));
            return result;
        }

        /// <summary>Hill climbing over the 3x3x3 neighbourhood of row, column and angle.</summary>
        private static (int, int, double, double) Climb(Plane img, bool[] dom, int l, int r, int c, double a, double step, double a0, double a1, Func<int, double, Mask> maskAt)
        {
            double bestS = -1;
            int br = r, bc = c;
            double ba = a;
            for (int iter = 0; iter < 8; iter++)
            {
                int cr = br, cc = bc;
                double ca = ba;
                for (int k = -1; k <= 1; k++)
                {
                    double ak = ca + k * step;
                    if (ak < a0 - 1e-12 || ak > a1 + 1e-12) continue;
                    var m = maskAt(l, ak);
                    for (int dr = -1; dr <= 1; dr++)
                        for (int dc = -1; dc <= 1; dc++)
                        {
                            int rr = cr + dr, col = cc + dc;
                            if (rr < 0 || col < 0 || rr >= img.H || col >= img.W || !dom[rr * img.W + col]) continue;
                            double s = Score(img, m, rr, col);
                            if (s > bestS + 1e-12) { bestS = s; br = rr; bc = col; ba = ak; }
                        }
                }
                if (br == cr && bc == cc && ba == ca) break;
            }
            return (br, bc, ba, bestS);
        }

        /// <summary>
        /// Least-squares style refinement of the peak at full resolution: in row, column and
        /// angle in turn, a parabola through the scores at +-h, for halving h; the model is
        /// resampled at the sub-pixel pose each time.
        /// </summary>
        private static (double, double, double, double) SubPixel(HShapeModel model, Plane img, int r, int c, double a, double s, double step, double a0, double a1)
        {
            double[] x = { r, c, a };
            double best = s;
            double Eval(double[] p)
            {
                if (p[2] < a0 - 1e-12 || p[2] > a1 + 1e-12) return -1;
                int ir = (int)Math.Floor(p[0]), ic = (int)Math.Floor(p[1]);
                return Score(img, BuildMask(model, 0, p[2], p[0] - ir, p[1] - ic), ir, ic);
            }
            for (double h = 0.5; h >= 0.06; h *= 0.5)
            {
                for (int d = 0; d < 3; d++)
                {
                    double hd = d == 2 ? h * step : h;
                    var pm = (double[])x.Clone(); pm[d] -= hd;
                    var pp = (double[])x.Clone(); pp[d] += hd;
                    double sm = Eval(pm), sp = Eval(pp);
                    double off = 0;
                    if (sm >= 0 && sp >= 0)
                    {
                        double den = sm - 2 * best + sp;
                        if (den < -1e-12) off = Math.Clamp(0.5 * (sm - sp) / den, -1, 1);
                    }
                    else if (sm > best) off = -1;
                    else if (sp > best) off = 1;
                    if (sm > best && sm >= sp && off > -0.5) off = -1;
                    if (sp > best && sp > sm && off < 0.5) off = 1;
                    if (off == 0) continue;
                    var pn = (double[])x.Clone(); pn[d] += off * hd;
                    double sn = Eval(pn);
                    if (sn > best) { best = sn; x = pn; }
                }
            }
            return (x[0], x[1], x[2], best);
        }

        /// <summary>Angle step at a level: atan(1 / the model's radius there).</summary>
        private static double AngleStep(HShapeModel model, int l)
        {
            double rad = 0.5 * Math.Sqrt((double)model.Width * model.Width + (double)model.Height * model.Height) / (1 << l);
            return Math.Atan(1.0 / Math.Max(1.0, rad));
        }

        /// <summary>
        /// The model at level l turned by angle a (counter-clockwise, rows down) about its
        /// reference point, placed at (fr, fc) from the base pixel: for each image offset, the
        /// bilinearly sampled model grey value.
        /// </summary>
        private static Mask BuildMask(HShapeModel model, int l, double a, double fr = 0, double fc = 0)
        {
            var t = model.Level(l);
            double f = 1 << l;
            double refR = ((model.Height - 1) / 2.0 - (f - 1) / 2) / f;
            double refC = ((model.Width - 1) / 2.0 - (f - 1) / 2) / f;
            double cos = Math.Cos(a), sin = Math.Sin(a);
            int ext = (int)Math.Ceiling(0.5 * Math.Sqrt((double)t.W * t.W + (double)t.H * t.H)) + 1;
            int cap = (2 * ext + 1) * (2 * ext + 1), n = 0;
            var dr = new int[cap]; var dc = new int[cap]; var tv = new float[cap];
            double sum = 0;
            for (int y = -ext; y <= ext; y++)
                for (int x = -ext; x <= ext; x++)
                {
                    // Inverse rotation of the image offset into model coordinates.
                    double mr = refR + (y - fr) * cos + (x - fc) * sin;
                    double mc = refC - (y - fr) * sin + (x - fc) * cos;
                    if (mr < -1e-9 || mc < -1e-9 || mr > t.H - 1 + 1e-9 || mc > t.W - 1 + 1e-9) continue;
                    int r0 = Math.Clamp((int)Math.Floor(mr), 0, Math.Max(0, t.H - 2)), c0 = Math.Clamp((int)Math.Floor(mc), 0, Math.Max(0, t.W - 2));
                    int r1 = Math.Min(r0 + 1, t.H - 1), c1 = Math.Min(c0 + 1, t.W - 1);
                    double wr = Math.Clamp(mr - r0, 0, 1), wc = Math.Clamp(mc - c0, 0, 1);
                    double v = (1 - wr) * ((1 - wc) * t.V[r0 * t.W + c0] + wc * t.V[r0 * t.W + c1]) + wr * ((1 - wc) * t.V[r1 * t.W + c0] + wc * t.V[r1 * t.W + c1]);
                    dr[n] = y; dc[n] = x; tv[n] = (float)v; sum += v; n++;
                }
            Array.Resize(ref dr, n); Array.Resize(ref dc, n); Array.Resize(ref tv, n);
            var m = new Mask { Dr = dr, Dc = dc, T = tv };
            double mean = n > 0 ? sum / n : 0, norm = 0;
            m.MinDr = m.MinDc = int.MaxValue; m.MaxDr = m.MaxDc = int.MinValue;
            for (int i = 0; i < n; i++)
            {
                tv[i] = (float)(tv[i] - mean);
                norm += (double)tv[i] * tv[i];
                m.MinDr = Math.Min(m.MinDr, dr[i]); m.MaxDr = Math.Max(m.MaxDr, dr[i]);
                m.MinDc = Math.Min(m.MinDc, dc[i]); m.MaxDc = Math.Max(m.MaxDc, dc[i]);
            }
            if (n == 0) m.MinDr = m.MaxDr = m.MinDc = m.MaxDc = 0;
            m.Norm = Math.Sqrt(norm);
            return m;
        }

        /// <summary>Normalised cross-correlation with the reference point at (r, c), clipped at 0; -1 where the model leaves the image.</summary>
        private static double Score(Plane img, Mask m, int r, int c)
        {
            if (r + m.MinDr < 0 || r + m.MaxDr >= img.H || c + m.MinDc < 0 || c + m.MaxDc >= img.W) return -1;
            int n = m.T.Length;
            if (n == 0 || m.Norm < 1e-9) return 0;
            double s1 = 0, s2 = 0, st = 0;
            var v = img.V;
            var t = m.T;
            int w = img.W;
            for (int i = 0; i < n; i++)
            {
                double g = v[(r + m.Dr[i]) * w + c + m.Dc[i]];
                s1 += g; s2 += g * g; st += t[i] * g;
            }
            double var = s2 - s1 * s1 / n;
            if (var <= 1e-6 * n) return 0;
            return Math.Max(0, st / (m.Norm * Math.Sqrt(var)));
        }

        /// <summary>
        /// Best first; a match overlapping a better one by more than maxOverlap (the shared part
        /// of the smaller turned model rectangle) is dropped, as is a near duplicate; at most
        /// numMatches (0: all).
        /// </summary>
        public static List<Match> Select(List<Match> found, int numMatches, double maxOverlap, HShapeModel[] models)
        {
            var kept = new List<Match>();
            foreach (var m in found.OrderByDescending(x => x.Score))
            {
                bool drop = false;
                foreach (var k in kept)
                {
                    if (k.Model == m.Model && Math.Abs(k.Row - m.Row) <= 1 && Math.Abs(k.Col - m.Col) <= 1) { drop = true; break; }
                    if (Overlap(k, models[k.Model], m, models[m.Model]) > maxOverlap) { drop = true; break; }
                }
                if (drop) continue;
                kept.Add(m);
                if (numMatches > 0 && kept.Count >= numMatches) break;
            }
            return kept;
        }

        private static double Overlap(Match a, HShapeModel ma, Match b, HShapeModel mb)
        {
            // Sample the smaller rectangle and count the samples inside the other one.
            if ((double)ma.Width * ma.Height > (double)mb.Width * mb.Height) { (a, b) = (b, a); (ma, mb) = (mb, ma); }
            const int N = 16;
            int inside = 0;
            double ca = Math.Cos(a.Angle), sa = Math.Sin(a.Angle), cb = Math.Cos(b.Angle), sb = Math.Sin(b.Angle);
            for (int i = 0; i < N; i++)
                for (int j = 0; j < N; j++)
                {
                    double u = ((i + 0.5) / N - 0.5) * ma.Height, v = ((j + 0.5) / N - 0.5) * ma.Width;
                    double pr = a.Row + u * ca - v * sa, pc = a.Col + u * sa + v * ca;
                    double dr = pr - b.Row, dc = pc - b.Col;
                    double ub = dr * cb + dc * sb, vb = -dr * sb + dc * cb;
                    if (Math.Abs(ub) <= mb.Height / 2.0 && Math.Abs(vb) <= mb.Width / 2.0) inside++;
                }
            return (double)inside / (N * N);
        }
    }
}
