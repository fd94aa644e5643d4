/*
 * Checks three numeric helpers of MathFunctions against hand-worked answers and against the inputs
 * they must refuse. The helpers are a factorial, a linear system solver whose answer is multiplied
 * back, and a spline that is built once into an array and then evaluated.
 */
using System;
using Xunit;

namespace GMS3DTaylor.Tests
{
    public class MathTests
    {
        [Fact]
        public void Factorial()
        {
            Assert.Equal(24, MathFunctions.factorial(4));
            // 12! = 479001600 still fits a 32-bit int, while 13! = 6227020800 does not; the tests
            // expect 12 to be the largest accepted input and negative inputs to be refused.
            Assert.Equal(479001600, MathFunctions.factorial(12));
            Assert.Throws<ApplicationException>(() => MathFunctions.factorial(13));
            Assert.Throws<ApplicationException>(() => MathFunctions.factorial(-1));
        }

        [Fact]
        public void LinearSystemIsSolvedOrReportedSingular()
        {
            // The exact solution is (2, 3, -1); for the first row, 2·2 + 3 + 1 = 8.
            double[,] matrix = { { 2, 1, -1 }, { -3, -1, 2 }, { -2, 1, 2 } };
            double[] rhs = { 8, -11, -3 };
            double[] solution = MathFunctions.bSolveLinearSystem(ref matrix, ref rhs);
            double[] back = MathFunctions.daMultipyMatrixVector(ref matrix, ref solution);
            for (int i = 0; i < 3; i++) Assert.Equal(rhs[i], back[i], 10);

            // The first two rows are equal, so the matrix is singular, and the solver is expected
            // to return null rather than throw.
            double[,] singular = { { 1, 2, 3 }, { 1, 2, 3 }, { 0, 1, 1 } };
            Assert.Null(MathFunctions.bSolveLinearSystem(ref singular, ref rhs));

            double[] shortRhs = { 1, 2 };
            Assert.Throws<ArgumentException>(() => MathFunctions.bSolveLinearSystem(ref matrix, ref shortRhs));
        }

        [Fact]
        public void NaturalSplinePassesThroughItsPointsAndIsExactForALine()
        {
            double[] x = { 0, 1, 2, 4 };
            double[] y = { 1, 3, 2, 5 };
            double[] spline = MathFunctions.daBuildSplineInterpolation(ref x, ref y);
            for (int i = 0; i < x.Length; i++) Assert.Equal(y[i], MathFunctions.dInterpolateSpline(ref spline, x[i]), 12);

            double[] line = { 1, 3, 5, 9 };
            double[] lineSpline = MathFunctions.daBuildSplineInterpolation(ref x, ref line);
            // The data lie on y = 1 + 2x, so the value at 3, between knots 2 and 4, must be 7.
            Assert.Equal(7.0, MathFunctions.dInterpolateSpline(ref lineSpline, 3.0), 12);

            double[] shortY = { 1, 2 };
            Assert.Throws<ArgumentException>(() => MathFunctions.daBuildSplineInterpolation(ref x, ref shortY));
        }
    }
}
