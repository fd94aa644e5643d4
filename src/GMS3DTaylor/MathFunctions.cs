using System;

namespace GMS3DTaylor
{
	public class MathFunctions
	{
		// Makes factorials, up to 12!
		static public int factorial (int n)
		{
			// Rejects negatives and anything above 12, because 13! is 6227020800 and no longer
			// fits in an int, while 12! is 479001600.
			if( n < 0 || 12 < n ) { 
				throw new System.ApplicationException ("factorial(n) out of range (0...12)"); 
			}

			// Ends the recursion, with 0! and 1! both giving 1.
			if( n < 2 ) { return 1; }
			// The pre-decrement passes n-1 to the recursive call, but the left operand n is read
			// first, so 4 gives 4 * 3! = 24.
			return  n * MathFunctions.factorial (--n);
		}

		static public double[] daMultipyMatrixVector( ref double[,] daaMatrix, ref double[] daVector)
		{
			// Arrays all start at 0 (no +1 complications!! ... yay! ). 
			double[] daResult = new double[daaMatrix.GetLength(0)];

			// (idx0, idx1) == (row, column)
			for( int idxRow = 0; idxRow < daaMatrix.GetLength(0); ++idxRow)
			{
				// Each row's sum starts from zero because the result holds one dot product per
				// matrix row.
				daResult[idxRow] = 0;
				// The vector must have at least as many entries as the matrix has columns, or the
				// indexing throws.
				for( int idxCol = 0; idxCol < daaMatrix.GetLength(1); ++idxCol)
				{
					daResult[idxRow] += daaMatrix[idxRow,idxCol] * daVector[idxCol];
				}
			}

			return daResult;
		}

		static public double[] bSolveLinearSystem( ref double[,] daaMatrix, ref double[] daRightHandSide)
		{
			// Wrapper function using ALGLIB's matrix solve with LU factorization to solve an NxN linear system.
			//
			//%Check matrix dimensions are correct
			int N = daRightHandSide.Length;
			// The matrix must be square and match the right hand side length, since the solve
			// treats it as an N by N system.
			if( daaMatrix.GetLength(0) != N || daaMatrix.GetLength(1) != N) {
				throw new System.ArgumentException("The sizes do not match.\nThe matrix is " 
					+ daaMatrix.GetLength(0) + " by " + daaMatrix.GetLength(1) 
					+ " and the right hand side has length " + N);
			}

			double[] daSolution = new double[N];
			// Returns null instead of throwing when the solver reports failure, so callers must
			// check the result.
			if( ALGLIB.rsolve.rmatrixsolve(daaMatrix, daRightHandSide, N, ref daSolution) ) {
				return daSolution;
			}

			return null;
		}

		static public double[] daBuildSplineInterpolation( ref double[] daX, ref double[] daY)
		{
			// Wrapper function to use ALGLIB functions to get a natural cubic spline interpolant from
			//  the given X and Y dat arrays.  Returns the spline interpoland data to be used later
			//  for interpolation at other (x,y) points.
			//
			//%Check array is correct size
			if( daX.Length != daY.Length){
				throw new System.ArgumentException("The sizes do not match.\ndaX has length " 
					+ daX.Length + " and daY has length " + daY.Length);
			}

			double[] daSplineInterpolant = new double[0];  // has to be given, but doesn't need to have any length/data
			// The two boundary types of 2 with values of 0.0 set the second derivative to zero at
			// both ends, which gives the natural spline.
			ALGLIB.spline3.buildcubicspline(daX,daY,daX.Length,2, 0.0,2, 0.0, ref daSplineInterpolant);

			return daSplineInterpolant;
		}

		static public double dInterpolateSpline( ref double[] daInterpolation, double dX)
		{
			// Wrapper function to use ALGLIB's interpolation functions
			return ALGLIB.spline3.splineinterpolation(ref daInterpolation, dX);
		}
	}
}
