// Stand-in for the host modelling program's GXNet pager utilities (CPGU), pager formulas (CPGEXP)
// and 2D FFT (CFFT2), which cannot be had here. The transforms are handed on to MathNet.Numerics,
// the formulas to NCalc.
//
// CPGU.Fill fills plainly: it grows the data outward and rolls the filled cells off toward a
// base value. Its arguments mxf, mxp, ampLmt, edgeLmt, edgeWidth, nPass and refFile are not used.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using GeoEngine.Core.GXNet;
using MathNet.Numerics.IntegralTransforms;

namespace Geosoft.Desktop.GXNet
{
    public static class CPGU
    {
        /// <summary>
        /// Makes pgOut the expanded pgIn: nx by ny where given, else each side grown by percent
        /// and rounded up to even; shape 1 makes it square. Sides are never smaller than pgIn's;
        /// pgIn sits at the centre (offset (new - old) / 2) and the border is dummy. A 3D pager
        /// keeps its slices.
        /// </summary>
        public static void Expand(CPG pgIn, CPG pgOut, double percent, int shape, int nx, int ny)
        {
            int rows = pgIn.iNRows(), cols = pgIn.iNCols();
            int newCols = nx > 0 ? nx : Grow(cols, percent);
            int newRows = ny > 0 ? ny : Grow(rows, percent);
            if (shape == 1) newCols = newRows = Math.Max(newCols, newRows);
            newCols = Math.Max(newCols, cols);
            newRows = Math.Max(newRows, rows);
            pgOut.SetSize(pgIn.iNSlices(), newRows, newCols);
            pgOut.CopySubset3D(pgIn, 0, (newRows - rows) / 2, (newCols - cols) / 2, 0, 0, 0, pgIn.iNSlices(), rows, cols);
        }

        private static int Grow(int side, double percent)
        {
            int grown = (int)Math.Ceiling(side * (1.0 + percent / 100.0));
            return grown + grown % 2;
        }

        /// <summary>
        /// Replaces every dummy: pass by pass, a dummy next to data takes the mean of its non-dummy
        /// neighbours; then the filled cells roll off toward rollBase (the data mean when it is
        /// dummy) over rollDist cells (0: to the pager edge), linearly for rollOffMethod 1, else
        /// along a cosine.
        /// </summary>
        public static void Fill(CPG pg, int rollOffMethod, double rollBase, int rollDist, int mxf, int mxp,
                                double ampLmt, double edgeLmt, int edgeWidth, int nPass, string refFile)
        {
            int rows = pg.iNRows(), cols = pg.iNCols();
            double baseValue = rollBase;
            if (baseValue == CPG.DUMMY)
                using (CST stats = CST.Create())
                {
                    pg.Statistics(stats);
                    baseValue = stats.rGetInfo(6);
                }

            // pass[cell]: the pass that filled the cell, 0 for data.
            int[] pass = new int[rows * cols];
            List<int> dummies = Enumerable.Range(0, rows * cols).Where(cell => pg.data[cell] == CPG.DUMMY).ToList();
            int lastPass = 0;
            while (true)
            {
                List<KeyValuePair<int, double>> next = new List<KeyValuePair<int, double>>();
                foreach (int cell in dummies)
                {
                    int r = cell / cols, c = cell % cols, count = 0;
                    double sum = 0.0;
                    for (int i = Math.Max(r - 1, 0); i <= Math.Min(r + 1, rows - 1); i++)
                        for (int j = Math.Max(c - 1, 0); j <= Math.Min(c + 1, cols - 1); j++)
                            if (pg[0, i, j] != CPG.DUMMY) { sum += pg[0, i, j]; count++; }
                    if (count > 0) next.Add(new KeyValuePair<int, double>(cell, sum / count));
                }
                if (next.Count == 0) break;
                lastPass++;
                foreach (KeyValuePair<int, double> cell in next)
                {
                    pg.data[cell.Key] = cell.Value;
                    pass[cell.Key] = lastPass;
                }
                dummies.RemoveAll(cell => pass[cell] == lastPass);
            }

            double distance = rollDist > 0 ? rollDist : lastPass;
            for (int cell = 0; cell < pass.Length; cell++)
            {
                if (pass[cell] == 0) continue;
                double t = Math.Min(1.0, pass[cell] / distance);
                double weight = rollOffMethod == 1 ? 1.0 - t : 0.5 * (1.0 + Math.Cos(Math.PI * t));
                pg.data[cell] = baseValue + (pg.data[cell] - baseValue) * weight;
            }
        }

        /// <summary>
        /// Writes the pager as a grid file with the given origin, cell sizes, rotation and
        /// projection.
        /// </summary>
        public static void SaveFile(CPG pg, double x0, double y0, double dx, double dy, double rot, object reserved, CIPJ ipj, string file)
        {
            using (CIMG img = CIMG.CreateNewFile(pg.iEType(), 1, pg.iNCols(), pg.iNRows(), file))
            {
                img.SetInfo(dx, dy, x0, y0, rot);
                img.SetIPJ(ipj);
                img.SetPG(pg);
            }
        }
    }

    /// <summary>
    /// Formulas of the form "name = expression;" evaluated cell by cell over the pagers added to
    /// it, where DUMMY is -1.0e32.
    /// </summary>
    public class CPGEXP : IDisposable
    {
        private readonly Dictionary<string, CPG> pagers = new Dictionary<string, CPG>();

        public static CPGEXP Create() { return new CPGEXP(); }

        public void AddPager(CPG pg, string name) { pagers[name] = pg; }

        public void DoFormula(string formula, int maxLength)
        {
            foreach (string statement in formula.Split(';'))
            {
                int equals = statement.IndexOf('=');
                if (equals < 0) continue;
                CPG target = pagers[statement.Substring(0, equals).Trim()];
                NCalc.Expression expression = new NCalc.Expression(statement.Substring(equals + 1));
                expression.Parameters["DUMMY"] = CPG.DUMMY;
                double[] result = new double[target.data.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    foreach (KeyValuePair<string, CPG> pager in pagers)
                        expression.Parameters[pager.Key] = i < pager.Value.data.Length ? pager.Value.data[i] : CPG.DUMMY;
                    result[i] = Convert.ToDouble(expression.Evaluate());
                }
                result.CopyTo(target.data, 0);
            }
        }

        public void Dispose() { }
    }

    public static class CFFT2
    {
        /// <summary>
        /// Direction 0: the pager holds N + 2 columns with its data in the first N. A real FFT
        /// along each row leaves N/2 + 1 complex values as (re, im) in columns 2k and 2k + 1, then
        /// a complex FFT runs down each column pair. Direction 1 undoes it (scaled by 1/(rows N)),
        /// leaving the data in the first N columns.
        /// </summary>
        public static void TransPG(CPG pg, int direction)
        {
            int rows = pg.iNRows(), cols = pg.iNCols();
            if (direction == 0) TransRows(pg, false);
            Complex[] column = new Complex[rows];
            for (int k = 0; k + 1 < cols; k += 2)
            {
                for (int r = 0; r < rows; r++) column[r] = new Complex(pg[0, r, k], pg[0, r, k + 1]);
                if (direction == 0) Fourier.Forward(column, FourierOptions.Matlab);
                else Fourier.Inverse(column, FourierOptions.Matlab);
                for (int r = 0; r < rows; r++)
                {
                    pg[0, r, k] = column[r].Real;
                    pg[0, r, k + 1] = column[r].Imaginary;
                }
            }
            if (direction != 0) TransRows(pg, true);
        }

        private static void TransRows(CPG pg, bool inverse)
        {
            int cols = pg.iNCols();
            double[] row = new double[cols];
            for (int r = 0; r < pg.iNRows(); r++)
            {
                Array.Copy(pg.data, r * cols, row, 0, cols);
                if (inverse) Fourier.InverseReal(row, cols - 2, FourierOptions.Matlab);
                else Fourier.ForwardReal(row, cols - 2, FourierOptions.Matlab);
                Array.Copy(row, 0, pg.data, r * cols, cols);
            }
        }
    }
}
