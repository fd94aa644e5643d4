using System;
using Spatial.Geometry;

namespace Geosoft.GravityAndMagneticsModeling.Blakely
{
    /// <summary>
    /// Gravity of a uniform right rectangular prism (Blakely's gbox): the closed form summed over
    /// the prism's eight corners, z positive down.
    /// </summary>
    public class GBoxCoreCalculations
    {
        /// <summary>
        /// Vertical attraction at the point of the prism between TopLeft and BottomRight, for unit
        /// density and without G. The corners are used as given, so a prism whose z runs upward
        /// from the point gives the same sign as its mirror image below.
        /// </summary>
        public double GetGravityResponseOfPrismAtObservationPoint(Prism oPrism, Point3D oPoint)
        {
            double[] daX = { oPrism.TopLeft.X - oPoint.X, oPrism.BottomRight.X - oPoint.X };
            double[] daY = { oPrism.TopLeft.Y - oPoint.Y, oPrism.BottomRight.Y - oPoint.Y };
            double[] daZ = { oPrism.TopLeft.Z - oPoint.Z, oPrism.BottomRight.Z - oPoint.Z };
            double dSum = 0.0;

            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    for (int k = 0; k < 2; k++)
                    {
                        double x = daX[i], y = daY[j], z = daZ[k];
                        double r = Math.Sqrt(x * x + y * y + z * z);
                        // Each term vanishes where its factor is 0 (a corner on the plane of the
                        // point, or above it), so it is skipped there rather than giving 0 * inf.
                        double dTerm = 0.0;
                        if (z != 0.0) { dTerm += z * Math.Atan(x * y / (z * r)); }
                        if (x != 0.0) { dTerm -= x * Math.Log(r + y); }
                        if (y != 0.0) { dTerm -= y * Math.Log(r + x); }
                        // + for the far corner (index 1) along an odd count of axes.
                        dSum += ((i + j + k) % 2 == 1) ? dTerm : -dTerm;
                    }
                }
            }
            return dSum;
        }
    }
}
