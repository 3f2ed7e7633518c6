// Stand-in for the HALCON .NET library (HalconDotNet), written from the project's callers in plain C#.
// HTuple: a tuple of control values, each an int, a double or a string. The element type is kept:
// int op int stays int (so `/` on two ints divides as integers), anything with a double gives a double.
// An element t[i] is itself a 1-element HTuple. The .tup files are the stand-in's own text format:
// one value a line, prefixed "i ", "d " or "s ".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace HalconDotNet
{
    /// <summary>
    /// Keeps each value boxed in the list V, and every operation reads or rebuilds that list.
    /// Arithmetic goes through Arith, where BroadcastLength lets a one-element operand pair with
    /// each element of the other; an empty operand gives an empty result, and two lengths above one
    /// that differ throw. Comparisons go element by element, treat a string as greater than any
    /// number, and a shorter tuple that matches as far as it goes counts as smaller. ReadTuple and
    /// WriteTuple read and write the same line format, so a written tuple reads back with its
    /// element types unchanged.
    /// </summary>
    public class HTuple
    {
        internal List<object> V = new List<object>();

        public HTuple() { }

        public HTuple(int i) { V.Add(i); }

        public HTuple(double d) { V.Add(d); }

        public HTuple(HTuple t) { V = new List<object>(t.V); }

        private HTuple(string s) { V.Add(s); }

        internal static HTuple FromD(IEnumerable<double> values) => new HTuple { V = values.Select(v => (object)v).ToList() };

        internal static HTuple FromI(IEnumerable<int> values) => new HTuple { V = values.Select(v => (object)v).ToList() };

        internal static HTuple FromO(IEnumerable<object> values) => new HTuple { V = values.ToList() };

        /// <summary>All elements as doubles (ints are converted, strings throw).</summary>
        internal double[] ToDArr() => V.Select(ToDouble).ToArray();

        /// <summary>All elements as ints (doubles are rounded, as HALCON does for integer parameters).</summary>
        internal int[] ToIArr() => V.Select(o => o is int i ? i : (int)Math.Round(ToDouble(o), MidpointRounding.AwayFromZero)).ToArray();

        /// <summary>Element 0 as a string.</summary>
        internal string S
        {
            get
            {
                object o = First();
                return o is string s ? s : Convert.ToString(o, CultureInfo.InvariantCulture);
            }
        }

        public int Length => V.Count;

        public double D => ToDouble(First());

        public int I => First() is int i ? i : throw new HOperatorException("tuple element is not an integer");

        public HTuple this[int index]
        {
            get
            {
                if (index < 0 || index >= V.Count) throw new HOperatorException("tuple index " + index + " out of range");
                return FromO(new[] { V[index] });
            }
            set
            {
                if (index < 0) throw new HOperatorException("tuple index " + index + " out of range");
                if (value.V.Count != 1) throw new HOperatorException("a tuple element must be set from one value");
                while (V.Count <= index) V.Add(0);
                V[index] = value.V[0];
            }
        }

        public static implicit operator HTuple(int i) => new HTuple(i);

        public static implicit operator HTuple(double d) => new HTuple(d);

        public static implicit operator HTuple(string s) => new HTuple(s);

        public static implicit operator double(HTuple t) => t.D;

        public static explicit operator int(HTuple t) => t.I;

        private object First() => V.Count > 0 ? V[0] : throw new HOperatorException("empty tuple");

        internal static double ToDouble(object o) => o switch
        {
            int i => i,
            double d => d,
            _ => throw new HOperatorException("tuple element is not a number"),
        };

        /// <summary>Length of an element-wise operation: every operand has 1 element or the same n.</summary>
        internal static int BroadcastLength(params HTuple[] ts)
        {
            int n = 1;
            foreach (var t in ts)
            {
                if (t.Length == 0) return 0;
                if (t.Length != 1)
                {
                    if (n != 1 && n != t.Length) throw new HOperatorException("tuples of different lengths");
                    n = t.Length;
                }
            }
            return n;
        }

        internal object At(int i) => V.Count == 1 ? V[0] : V[i];

        internal double DAt(int i) => ToDouble(At(i));

        private static HTuple Arith(HTuple a, HTuple b, Func<int, int, int> intOp, Func<double, double, double> dblOp)
        {
            int n = BroadcastLength(a, b);
            var res = new List<object>(n);
            for (int i = 0; i < n; i++)
            {
                object x = a.At(i), y = b.At(i);
                if (x is int xi && y is int yi) res.Add(intOp(xi, yi));
                else res.Add(dblOp(ToDouble(x), ToDouble(y)));
            }
            return FromO(res);
        }

        public static HTuple operator +(HTuple a, HTuple b) => Arith(a, b, (x, y) => x + y, (x, y) => x + y);

        public static HTuple operator +(HTuple a, int b) => a + new HTuple(b);

        public static HTuple operator +(HTuple a, double b) => a + new HTuple(b);

        public static HTuple operator -(HTuple a, HTuple b) => Arith(a, b, (x, y) => x - y, (x, y) => x - y);

        public static HTuple operator -(HTuple a, int b) => a - new HTuple(b);

        public static HTuple operator -(HTuple a, double b) => a - new HTuple(b);

        public static HTuple operator *(HTuple a, HTuple b) => Arith(a, b, (x, y) => x * y, (x, y) => x * y);

        public static HTuple operator *(HTuple a, int b) => a * new HTuple(b);

        public static HTuple operator /(HTuple a, int b) => Arith(a, new HTuple(b),
            (x, y) => y == 0 ? throw new HOperatorException("division by zero") : x / y,
            (x, y) => y == 0 ? throw new HOperatorException("division by zero") : x / y);

        /// <summary>Compares two tuples element by element (numbers by value, strings ordinally); a prefix is smaller.</summary>
        internal static int Compare(HTuple a, HTuple b)
        {
            int n = Math.Min(a.Length, b.Length);
            for (int i = 0; i < n; i++)
            {
                int c = CompareElem(a.V[i], b.V[i]);
                if (c != 0) return c;
            }
            return a.Length.CompareTo(b.Length);
        }

        private static int CompareElem(object x, object y)
        {
            if (x is string xs && y is string ys) return string.CompareOrdinal(xs, ys);
            if (x is string) return 1;
            if (y is string) return -1;
            if (x is int xi && y is int yi) return xi.CompareTo(yi);
            return ToDouble(x).CompareTo(ToDouble(y));
        }

        public static bool operator <(HTuple a, HTuple b) => Compare(a, b) < 0;

        public static bool operator >(HTuple a, HTuple b) => Compare(a, b) > 0;

        public static bool operator <(HTuple a, int b) => Compare(a, new HTuple(b)) < 0;

        public static bool operator >(HTuple a, int b) => Compare(a, new HTuple(b)) > 0;

        public static bool operator <=(HTuple a, int b) => Compare(a, new HTuple(b)) <= 0;

        public static bool operator >=(HTuple a, int b) => Compare(a, new HTuple(b)) >= 0;

        public void Append(HTuple tuple)
        {
            V.AddRange(tuple.V);
        }

        /// <summary>Releases nothing: the tuple stays usable.</summary>
        public void Dispose() { }

        public int TupleLength() => V.Count;

        public HTuple TupleMax()
        {
            if (V.Count == 0) throw new HOperatorException("tuple_max of an empty tuple");
            object best = V[0];
            foreach (var o in V) if (CompareElem(o, best) > 0) best = o;
            return FromO(new[] { best });
        }

        public HTuple TupleMin()
        {
            if (V.Count == 0) throw new HOperatorException("tuple_min of an empty tuple");
            object best = V[0];
            foreach (var o in V) if (CompareElem(o, best) < 0) best = o;
            return FromO(new[] { best });
        }

        public HTuple TupleLess(HTuple t2) => new HTuple(Compare(this, t2) < 0 ? 1 : 0);

        public HTuple TupleGreater(HTuple t2) => new HTuple(Compare(this, t2) > 0 ? 1 : 0);

        public HTuple TupleGreaterEqual(HTuple t2) => new HTuple(Compare(this, t2) >= 0 ? 1 : 0);

        public HTuple TupleSelect(HTuple index) => FromO(index.ToIArr().Select(i => this[i].V[0]));

        public HTuple TupleSortIndex()
        {
            var idx = Enumerable.Range(0, V.Count).ToList();
            var sorted = idx.OrderBy(i => V[i], Comparer<object>.Create(CompareElem)).ToList();
            return FromI(sorted);
        }

        public HTuple TupleConcat(HTuple t2) => FromO(V.Concat(t2.V));

        public HTuple TupleRad() => FromD(ToDArr().Select(d => d * Math.PI / 180.0));

        public HTuple TupleDeg() => FromD(ToDArr().Select(d => d * 180.0 / Math.PI));

        public HTuple TupleAbs() => FromO(V.Select(o => o is int i ? (object)Math.Abs(i) : Math.Abs(ToDouble(o))));

        public HTuple TupleSin() => FromD(ToDArr().Select(Math.Sin));

        public HTuple TupleCos() => FromD(ToDArr().Select(Math.Cos));

        public static HTuple TupleGenConst(HTuple length, HTuple constVal)
        {
            int n = length.ToIArr().FirstOrDefault();
            if (length.Length == 0 || n < 0) throw new HOperatorException("invalid tuple length");
            object v = constVal.First();
            return FromO(Enumerable.Repeat(v, n));
        }

        /// <summary>Reads a .tup file of the stand-in's own format (see WriteTuple).</summary>
        public static HTuple ReadTuple(HTuple fileName)
        {
            string path = fileName.S;
            if (!File.Exists(path)) throw new HOperatorException("cannot open tuple file " + path);
            var res = new List<object>();
            foreach (var line in File.ReadAllLines(path))
            {
                if (line.Length == 0) continue;
                if (line.Length < 2 || line[1] != ' ') throw new HOperatorException("bad line in tuple file " + path + ": " + line);
                string text = line.Substring(2);
                switch (line[0])
                {
                    case 'i': res.Add(int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture)); break;
                    case 'd': res.Add(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture)); break;
                    case 's': res.Add(text); break;
                    default: throw new HOperatorException("bad line in tuple file " + path + ": " + line);
                }
            }
            return FromO(res);
        }

        /// <summary>Writes the tuple as text: one value a line, "i 3", "d 2.5" or "s text".</summary>
        public void WriteTuple(HTuple fileName)
        {
            var lines = V.Select(o => o switch
            {
                int i => "i " + i.ToString(CultureInfo.InvariantCulture),
                double d => "d " + d.ToString("R", CultureInfo.InvariantCulture),
                _ => "s " + o,
            });
            File.WriteAllLines(fileName.S, lines);
        }
    }
}
