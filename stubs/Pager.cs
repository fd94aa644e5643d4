// Stand-in for the host modelling program's GXNet pager (CPG) and vector (CVV) classes, which
// cannot be had here. Values are doubles held in memory; -1.0e32 is the dummy; type 5 is double.
using System;
using System.Collections.Generic;

namespace GeoEngine.Core.GXNet
{
    /// <summary>
    /// A 2D pager (rows x cols), or a 3D one (slices x rows x cols).
    /// </summary>
    public class CPG : IDisposable
    {
        internal const double DUMMY = -1.0e32;
        private int slices, rows, cols;
        private readonly int type;
        internal double[] data;

        private CPG(int slices, int rows, int cols, int type)
        {
            this.type = type;
            SetSize(slices, rows, cols);
        }

        public static CPG Create(int rows, int cols, int type) { return new CPG(1, rows, cols, type); }
        public static CPG Create3D(int slices, int rows, int cols, int type) { return new CPG(slices, rows, cols, type); }

        public int iNRows() { return rows; }
        public int iNCols() { return cols; }
        public int iNSlices() { return slices; }
        public int iEType() { return type; }

        internal double this[int slice, int row, int col]
        {
            get { return data[(slice * rows + row) * cols + col]; }
            set { data[(slice * rows + row) * cols + col] = value; }
        }

        /// <summary>
        /// Gives the pager a new size with every cell dummy.
        /// </summary>
        internal void SetSize(int slices, int rows, int cols)
        {
            this.slices = slices;
            this.rows = rows;
            this.cols = cols;
            data = new double[slices * rows * cols];
            Dummy();
        }

        /// <summary>
        /// Keeps the top-left block of every slice; new cells are dummy.
        /// </summary>
        public void ReAllocate(int newRows, int newCols)
        {
            CPG old = new CPG(1, 0, 0, type);
            old.Copy(this);
            SetSize(slices, newRows, newCols);
            CopySubset3D(old, 0, 0, 0, 0, 0, 0, slices, Math.Min(rows, old.rows), Math.Min(cols, old.cols));
        }

        public void Copy(CPG src)
        {
            SetSize(src.slices, src.rows, src.cols);
            Array.Copy(src.data, data, data.Length);
        }

        public void CopySubset(CPG src, int dRow, int dCol, int sRow, int sCol, int nRows, int nCols)
        {
            CopySubset3D(src, 0, dRow, dCol, 0, sRow, sCol, 1, nRows, nCols);
        }

        public void CopySubset3D(CPG src, int dSlice, int dRow, int dCol, int sSlice, int sRow, int sCol, int nSlices, int nRows, int nCols)
        {
            // Within one pager it reads from a copy, so the block is not overwritten on the way.
            CPG from = src;
            if (src == this)
            {
                from = new CPG(1, 0, 0, type);
                from.Copy(src);
            }
            for (int s = 0; s < nSlices; s++)
                for (int r = 0; r < nRows; r++)
                    for (int c = 0; c < nCols; c++)
                        this[dSlice + s, dRow + r, dCol + c] = from[sSlice + s, sRow + r, sCol + c];
        }

        public void Dummy()
        {
            for (int i = 0; i < data.Length; i++) data[i] = DUMMY;
        }

        public void Range(ref double min, ref double max)
        {
            using (CST stats = CST.Create())
            {
                Statistics(stats);
                min = stats.rGetInfo(3);
                max = stats.rGetInfo(4);
            }
        }

        public void Statistics(CST stats)
        {
            foreach (double value in data) stats.Add(value);
        }

        public void ReadRow(int row, int col0, int n, CVV vv)
        {
            if (n == 0) n = cols - col0;
            vv.SetLength(n);
            for (int i = 0; i < n; i++) vv.SetReal(i, this[0, row, col0 + i]);
        }

        public void WriteRow(int row, int col0, int n, CVV vv)
        {
            if (n == 0) n = cols - col0;
            for (int i = 0; i < n; i++) this[0, row, col0 + i] = vv.rGetReal(i);
        }

        public void WriteCol(int col, int row0, int n, CVV vv)
        {
            if (n == 0) n = rows - row0;
            for (int i = 0; i < n; i++) this[0, row0 + i, col] = vv.rGetReal(i);
        }

        public void Dispose() { }
    }

    /// <summary>
    /// A vector of doubles that grows when it is written past its end.
    /// </summary>
    public class CVV : IDisposable
    {
        private readonly List<double> values = new List<double>();

        public static CVV CreateExt(int type, int length)
        {
            CVV vv = new CVV();
            vv.SetLength(length);
            return vv;
        }

        internal void SetLength(int length)
        {
            if (values.Count > length) values.RemoveRange(length, values.Count - length);
            while (values.Count < length) values.Add(CPG.DUMMY);
        }

        /// <summary>
        /// Past the end reads dummy.
        /// </summary>
        public double rGetReal(int i) { return i < values.Count ? values[i] : CPG.DUMMY; }

        public void SetReal(int i, double value)
        {
            if (i >= values.Count) SetLength(i + 1);
            values[i] = value;
        }

        public void FillReal(double value)
        {
            for (int i = 0; i < values.Count; i++) values[i] = value;
        }

        public int iLength() { return values.Count; }

        /// <summary>
        /// The stand-in's vectors always live in memory.
        /// </summary>
        public void MakeMemBased() { }

        public void Dispose() { }
    }
}
