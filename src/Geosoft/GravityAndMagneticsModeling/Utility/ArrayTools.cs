 using System;
using System.Diagnostics;
using System.Windows.Forms;

// Gx namespace is for general methods that are port-independent.
//  For example, property value and name messaging through the GxMag is port-specific and kept out of Gx.
using GeoEngine.Core.GXNet;
using Geosoft.Desktop.GXNet;
using Geosoft.GmsCoreGx3d;
using Geosoft.GxNet;

namespace Geosoft.GravityAndMagneticsModeling.Utility
{
    /// <summary>
    /// Contains methods for manipulating arrays of doubles, and for managing array-to-gridfile interface.
    /// </summary>
    public class ArrayTools
    {

        /// <summary>
        /// Confirms two arrays are the same dimensions.
        /// </summary>
        /// <param name="ArrayA">Array A</param>
        /// <param name="ArrayB">Array B</param>
        /// <returns></returns>
        public static bool ArrayDimensionsMatch(ref double[,] ArrayA, ref double[,] ArrayB)
        { 
            // Only the first two dimensions are compared.
            return !((ArrayA.GetLength(0) != ArrayB.GetLength(0)) ||  (ArrayA.GetLength(1) != ArrayB.GetLength(1)));  }

        /// <summary>
        /// Confirms two arrays are exactly equal
        /// </summary>
        /// <param name="ArrayA">Array double A</param>
        /// <param name="ArrayB">Array double B</param>
        /// <returns></returns>
        public static bool ArraysAreEqual(ref double[,] ArrayA, ref double[,] ArrayB)
        {
            // Dimensional check
            if( !ArrayDimensionsMatch(ref ArrayA, ref ArrayB) ) { return false; }

            // Value check
            for (int idxX = 0; idxX < ArrayA.GetLength(0); idxX++)
            {
                for (int idxY = 0; idxY < ArrayA.GetLength(1); idxY++)
                {
                    // Uses exact floating point equality, so values that differ by rounding alone
                    // count as unequal.
                    if( ArrayA[idxX,idxY] != ArrayB[idxX,idxY] ) { return false; }
                }
            }

            // Success
            return true;
        }

        /// <summary>
        /// Confirms two arrays are within a tolerance of each other.
        /// </summary>
        /// <param name="ArrayA">Array A</param>
        /// <param name="ArrayB">Array B</param>
        /// <param name="Tolerance">Maximum difference between corresponding elements</param>
        /// <returns></returns>
        public static bool ArraysAreEqual(ref double[,] ArrayA, ref double[,] ArrayB, double Tolerance)
        {
            // Dimensional check
            if (!ArrayDimensionsMatch(ref ArrayA, ref ArrayB)) { return false; }

            // Value check
            for (int idxX = 0; idxX < ArrayA.GetLength(0); idxX++)
            {
                for (int idxY = 0; idxY < ArrayA.GetLength(1); idxY++)
                {
                    // The tolerance is inclusive; a NaN in only one of the arrays is a difference.
                    if (Math.Abs(ArrayA[idxX, idxY] - ArrayB[idxX,idxY]) > Tolerance) { return false; }
                    if (double.IsNaN(ArrayA[idxX, idxY]) != double.IsNaN(ArrayB[idxX, idxY])) { return false; }
                }
            }

            // Success
            return true;
        }

        /// <summary>
        /// Reverses an array of doubles in both directions.
        /// </summary>
        /// <param name="ddaIn">The array to reverse</param>
        /// <returns>Reversed array</returns>
        public static double[,] daaReverse(ref double[,] ddaIn)
        {
            int iN0 = ddaIn.GetLength(0);
            int iN1 = ddaIn.GetLength(1);
            double[,] ddaRev = new double[iN0,iN1];

            //Flip the array both directions
            for(int n0=0; n0<iN0; ++n0) {
                for(int n1=0; n1<iN1; ++n1) {
                    // Mirrors both indices, so [0,0] ends up at [n0-1,n1-1]; this equals a 180
                    // degree rotation of the grid.
                    ddaRev[iN0-1-n0,iN1-1-n1] = ddaIn[n0,n1];
                }
            }

            return ddaRev;
        }

        /// <summary>
        /// Sets each element in an array to a given constant value.
        /// </summary>
        /// <param name="ddaIn">The array of doubles</param>
        /// <param name="dVal">The constant value</param>
        public static void daaSetToConstant(ref double[,] ddaIn, double dVal)
        {
            // Write it.
            int iNX = ddaIn.GetLength(0);
            int iNY = ddaIn.GetLength(1);

            for(int ix=0; ix<iNX; ++ix) {
                for(int iy=0; iy<iNY; ++iy) {
                    ddaIn[ix,iy] = dVal;
                }
            }
        }

        /// <summary>
        /// Sets the inclusive block from minx..maxx by miny..maxy; upper bounds past the array are
        /// clipped, but lower bounds are not checked.
        /// </summary>
        public static void daaSubSetToConstant(ref double[,] ddaIn, int minx, int miny, int maxx, int maxy, double dVal)
        {
            // Write it.
            int iNX = ddaIn.GetLength(0);
            int iNY = ddaIn.GetLength(1);

            // Stops at whichever comes first, the array edge or maxx inclusive.
            for(int ix=minx; ix<iNX && ix <= maxx; ++ix) {
                for(int iy=miny; iy<iNY && iy <= maxy; ++iy) {
                    ddaIn[ix,iy] = dVal;
                }
            }
        }

        public static void daaMultiplyByConstant(ref double[,] ddaIn, double dVal)
        {
            // Write it.
            int iNX = ddaIn.GetLength(0);
            int iNY = ddaIn.GetLength(1);

            for(int ix=0; ix<iNX; ++ix) {
                for(int iy=0; iy<iNY; ++iy) {
                    ddaIn[ix,iy] *= dVal;
                }
            }
        }

        /// <summary>
        /// Multiplies one array element by element by another.
        /// Result is stored in the first array.
        /// </summary>
        public static void daaMultiplyByArray(ref double[,] ddaResult, double[,] daaNoChange)
        {
            // Write it.
            int iN0 = ddaResult.GetLength(0);
            int iN1 = ddaResult.GetLength(1);
            // Both dimensions must match exactly, and ddaResult is modified in place.
            if( iN0 != daaNoChange.GetLength(0) ) {
                throw new System.ApplicationException("ArrayTools:MultiplyByArray(): dimension 0 mismatch");
            }
            if( iN1 != daaNoChange.GetLength(1) ) {
                throw new System.ApplicationException("ArrayTools:MultiplyByArray(): dimension 1 mismatch");
            }

            for(int n0=0; n0<iN0; ++n0) {
                for(int n1=0; n1<iN1; ++n1) {
                    ddaResult[n0,n1] *= daaNoChange[n0,n1];
                }
            }
        }

        /// <summary>
        /// Uses GxNet CVV object to vector-write array to IMG.
        /// </summary>
        public static void ArrayToGridfile(ref double[,] daa, GSGridInfo oGI, string outFileName)
        {
            int iN0 = daa.GetLength(0);
            int iN1 = daa.GetLength(1);

            // Create the output
            CIMG oIMG = null;
            CVV oCVV = null;
            try
            {
                // The file is opened with oGI.iKX, and the loop below chooses how to index the
                // array from the same value.
                oIMG = CIMG.CreateNewFile(5, oGI.iKX, oGI.iNX, oGI.iNY, outFileName);
                oIMG.SetIPJ(oGI.oIPJ);
                oIMG.SetInfo(oGI.DX, oGI.DY, oGI.OriginX, oGI.OriginY, oGI.Rot);

                // When iKX is -1 the file's lines are columns: iN1 lines of iN0 points.
                int iLines = ( oGI.iKX == -1 ) ? iN1 : iN0;
                int iPts = ( oGI.iKX == -1 ) ? iN0 : iN1;

                // Write the data
                oCVV = CVV.CreateExt(5, iPts);
                // Writes one line of iPts points each time, for iLines lines.
                for(int idxLine = 0; idxLine < iLines; ++idxLine)
                {
                    for(int idxPt=0; idxPt < iPts; ++idxPt)
                    {
                        // When iKX is -1 the array is read transposed, a column per line.
                        if( oGI.iKX == -1 ) { oCVV.SetReal(idxPt, daa[idxPt, idxLine]); }
                        else { oCVV.SetReal(idxPt, daa[idxLine,idxPt]); }
                    }
                    // Each line is written at its own index, starting from element 0.
                    oIMG.WriteV(idxLine,0,0,oCVV);
                }
            }
            finally
            {
                // Both objects are disposed even when the write fails part way.
                if( oIMG != null ) { oIMG.Dispose(); }
                if( oCVV != null ) { oCVV.Dispose(); }
            }
        }

        /// <summary>
        /// Increases the array dims by appending two new dims to second (idx=1) dim of the array.
        /// Copies existing data to left dims and creates gaps on the right two dims.
        /// Intended for Field Grid expand for FFT support which will wanting to multiply 
        ///  the array to be FFTd by a 2D window, which (by FFT definition) needs equal value data at both edges.
        /// </summary>
        public static void AddTwoColumnsToArray(ref double[,] d)
        {
            // The two new columns keep the default double value of 0.0.
            int i0 = d.GetLength(0);
            int i1 = d.GetLength(1);

            double[,] da = new double[i0,i1+2];
            for(int idx0 = 0; idx0 < i0; ++idx0) {
                for(int idx1 = 0; idx1 < i1; ++idx1) {
                    da[idx0,idx1] = d[idx0,idx1];
                }
            }
            // Replaces the caller's reference through ref; other references to the old array stay
            // at the old size.
            d = da;
        }

        public static void daaRange(ref double[,] daaIn, ref double min, ref double max)
        {
            int idxN0 = daaIn.GetLength(0);
            int idxN1 = daaIn.GetLength(1);

            // Min max.  NOTE... not checking for NAN's.
            const double ddUninitMax = 1.0e+32;
            // The starting values are sentinels, so an empty array gives back min 1e32 and max
            // -9e31 unchanged.
            const double ddUninitMin = -9.0e+31;
            min = ddUninitMax;
            max = ddUninitMin;
            for(int i0 = 0; i0 < idxN0; ++i0) {
                for(int i1 = 0; i1 < idxN1; ++i1) {
                    double ddThis = daaIn[i0,i1];
                    min = (ddThis < min) ? ddThis : min;
                    max = (ddThis > max) ? ddThis : max;
                }
            }
        }
        public static void LogArrayRange(ref double[,] daaIn, string message)
        {
            // The initial values are overwritten, because daaRange resets min and max itself.
            double min=1e32, max=-9e31;
            daaRange(ref daaIn, ref min, ref max);
            Trace.WriteLine(message + " min = " + GridStats.PrettyPrint(min) + " max = " + GridStats.PrettyPrint(max));
        }
        public static void LogArraySize(ref double[,] daaIn, string message)
        {
            int idx0 = daaIn.GetLength(0);
            int idx1 = daaIn.GetLength(1);
            Trace.WriteLine(message + " IDX0 = " + idx0 + " Idx1 = " + idx1);
        }
    }
}
