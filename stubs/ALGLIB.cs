// Stand-in for the ALGLIB numerical library's linear solve and cubic spline calls, which cannot
// be had here; the work is handed on to MathNet.Numerics.
using System.Linq;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.LinearAlgebra;

namespace ALGLIB
{
    public static class rsolve
    {
        /// <summary>
        /// Solves the n x n system a x = b; false when the matrix is singular.
        /// </summary>
        public static bool rmatrixsolve(double[,] a, double[] b, int n, ref double[] x)
        {
            var lu = Matrix<double>.Build.DenseOfArray(a).SubMatrix(0, n, 0, n).LU();
            if (lu.U.Diagonal().Contains(0.0)) return false;
            Vector<double> solution = lu.Solve(Vector<double>.Build.DenseOfArray(b.Take(n).ToArray()));
            if (solution.Any(value => double.IsNaN(value) || double.IsInfinity(value))) return false;
            x = solution.ToArray();
            return true;
        }
    }

    public static class spline3
    {
        /// <summary>
        /// The cubic spline through the n points with the given end conditions (type 0: parabolic
        /// end, 1: that first derivative, 2: that second derivative), kept in c as the knots, the
        /// values and the first derivatives at the knots.
        /// </summary>
        public static void buildcubicspline(double[] x, double[] y, int n, int boundLType, double boundL, int boundRType, double boundR, ref double[] c)
        {
            double[] knots = x.Take(n).ToArray();
            double[] values = y.Take(n).ToArray();
            CubicSpline spline = CubicSpline.InterpolateBoundaries(knots, values, Condition(boundLType), boundL, Condition(boundRType), boundR);
            c = knots.Concat(values).Concat(knots.Select(spline.Differentiate)).ToArray();
        }

        private static SplineBoundaryCondition Condition(int type)
        {
            return type == 1 ? SplineBoundaryCondition.FirstDerivative
                 : type == 2 ? SplineBoundaryCondition.SecondDerivative : SplineBoundaryCondition.ParabolicallyTerminated;
        }

        public static double splineinterpolation(ref double[] c, double x)
        {
            int n = c.Length / 3;
            return CubicSpline.InterpolateHermiteSorted(c.Take(n).ToArray(), c.Skip(n).Take(n).ToArray(), c.Skip(2 * n).ToArray()).Interpolate(x);
        }
    }
}
