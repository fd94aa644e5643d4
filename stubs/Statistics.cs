// Stand-in for the host modelling program's GXNet statistics (CST, CIMU.GridST) and number
// formatting (CSTR, CMATH) classes, which cannot be had here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GeoEngine.Core.GXNet
{
    /// <summary>
    /// Statistics of the values added to it, dummies left out.
    /// </summary>
    public class CST : IDisposable
    {
        private readonly List<double> values = new List<double>();

        public static CST Create() { return new CST(); }

        internal void Add(double value)
        {
            if (value != CPG.DUMMY) values.Add(value);
        }

        /// <summary>
        /// 3: minimum, 4: maximum, 6: mean, 11: standard deviation, 16: sum; dummy when there are
        /// no values or for any other code.
        /// </summary>
        public double rGetInfo(int info)
        {
            if (values.Count == 0) return CPG.DUMMY;
            double mean = values.Average();
            switch (info)
            {
                case 3: return values.Min();
                case 4: return values.Max();
                case 6: return mean;
                case 11: return values.Count < 2 ? 0.0 : Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / (values.Count - 1));
                case 16: return values.Sum();
                default: return CPG.DUMMY;
            }
        }

        public void Dispose() { }
    }

    public static class CIMU
    {
        /// <summary>
        /// Adds the values of a grid file to the statistics.
        /// </summary>
        public static void GridST(string file, CST stats)
        {
            using (CIMG img = CIMG.CreateFile(-32767, file, 0))
            using (CPG pg = CPG.Create(0, 0, 5))
            {
                img.GetPG(pg);
                pg.Statistics(stats);
            }
        }
    }

    public static class CSTR
    {
        /// <summary>
        /// The number with the given count of significant digits, right-aligned in width
        /// characters; a dummy is "*".
        /// </summary>
        public static void IFormatReal(double value, ref string text, int format, int width, int decimals)
        {
            text = (value == CPG.DUMMY ? "*" : value.ToString("G" + decimals, CultureInfo.InvariantCulture)).PadLeft(width);
        }
    }

    public static class CMATH
    {
        /// <summary>
        /// The value rounded to the given count of significant digits.
        /// </summary>
        public static double rRound(double value, int digits)
        {
            if (value == 0.0 || value == CPG.DUMMY) return value;
            double scale = Math.Pow(10.0, Math.Floor(Math.Log10(Math.Abs(value))) + 1 - digits);
            return Math.Round(value / scale) * scale;
        }
    }
}
