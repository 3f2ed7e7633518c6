// Stand-in for the HALCON .NET library (HalconDotNet), written from the project's callers in plain C#.
// A small MLP colour classifier in the stand-in's own .gmc text format: first line
// "inputs hidden outputs", then the hidden weights (hidden lines of inputs+1 numbers, bias last),
// then the output weights (outputs lines of hidden+1 numbers, bias last). Inputs are the pixel's
// channel values as they are (0..255); the hidden layer is tanh, the outputs softmax.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace HalconDotNet
{
    public class HClassMlp
    {
        private int inputs, hidden, outputs;
        private double[,] w1;   // hidden x (inputs + 1)
        private double[,] w2;   // outputs x (hidden + 1)

        public HClassMlp() { }

        public void ReadClassMlp(string fileName)
        {
            var tok = File.ReadAllText(fileName).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int p = 0;
            double Next()
            {
                if (p >= tok.Length)
                {
                    throw new HOperatorException("ReadClassMlp: " + fileName + " ends early");
                }
                return double.Parse(tok[p++], CultureInfo.InvariantCulture);
            }
            int ni = (int)Next(), nh = (int)Next(), no = (int)Next();
            if (ni < 1 || nh < 1 || no < 1)
            {
                throw new HOperatorException("ReadClassMlp: bad sizes in " + fileName);
            }
            var a = new double[nh, ni + 1];
            for (int h = 0; h < nh; h++)
                for (int i = 0; i <= ni; i++) a[h, i] = Next();
            var b = new double[no, nh + 1];
            for (int o = 0; o < no; o++)
                for (int h = 0; h <= nh; h++) b[o, h] = Next();
            inputs = ni; hidden = nh; outputs = no; w1 = a; w2 = b;
        }

        public void Dispose() { }

        public HClassMlp Clone()
        {
            return new HClassMlp
            {
                inputs = inputs, hidden = hidden, outputs = outputs,
                w1 = (double[,])w1?.Clone(), w2 = (double[,])w2?.Clone()
            };
        }

        /// <summary>
        /// Each domain pixel goes to its most probable class if that probability reaches the
        /// rejection threshold; the result holds one region per class, in class order.
        /// </summary>
        public HRegion ClassifyImageClassMlp(HImage image, double rejectionThreshold)
        {
            if (w1 == null)
            {
                throw new HOperatorException("ClassifyImageClassMlp: classifier not read");
            }
            var img = image.Image;
            if (img.Channels.Length != inputs)
            {
                throw new HOperatorException("ClassifyImageClassMlp: the image has " + img.Channels.Length + " channels, the classifier " + inputs + " inputs");
            }
            var cache = new Dictionary<int, int>();
            var runs = Enumerable.Range(0, outputs).Select(_ => new List<Run>()).ToArray();
            var x = new double[inputs];
            foreach (var run in img.ClippedDomain().Runs)
            {
                int curClass = -1, start = 0;
                for (int c = run.C0; c <= run.C1 + 1; c++)
                {
                    int cls = -1;
                    if (c <= run.C1)
                    {
                        int key = 0, idx = run.Row * img.Width + c;
                        for (int i = 0; i < inputs; i++) key = (key << 8) | img.Channels[i][idx];
                        if (!cache.TryGetValue(key, out cls))
                        {
                            for (int i = 0; i < inputs; i++) x[i] = img.Channels[i][idx];
                            cls = Classify(x, rejectionThreshold);
                            cache[key] = cls;
                        }
                    }
                    if (c > run.C1 || cls != curClass)
                    {
                        if (curClass >= 0) runs[curClass].Add(new Run(run.Row, start, c - 1));
                        curClass = cls; start = c;
                    }
                }
            }
            return new HRegion(runs.Select(r => (object)new RegionData(r)).ToList());
        }

        private int Classify(double[] x, double rejectionThreshold)
        {
            var hv = new double[hidden];
            for (int h = 0; h < hidden; h++)
            {
                double s = w1[h, inputs];
                for (int i = 0; i < inputs; i++) s += w1[h, i] * x[i];
                hv[h] = Math.Tanh(s);
            }
            var o = new double[outputs];
            double max = double.MinValue;
            for (int k = 0; k < outputs; k++)
            {
                double s = w2[k, hidden];
                for (int h = 0; h < hidden; h++) s += w2[k, h] * hv[h];
                o[k] = s;
                max = Math.Max(max, s);
            }
            double sum = 0;
            for (int k = 0; k < outputs; k++) { o[k] = Math.Exp(o[k] - max); sum += o[k]; }
            int best = 0;
            for (int k = 1; k < outputs; k++) if (o[k] > o[best]) best = k;
            return o[best] / sum >= rejectionThreshold ? best : -1;
        }
    }

    /// <summary>Only stored by the callers, never called.</summary>
    public class HOCRMlp
    {
    }
}
