using Geosoft.Desktop.GXNet;
using GeoEngine.Core.GXNet;


namespace Geosoft.GravityAndMagneticsModeling.Utility
{
    /// <summary>
    /// Expands the field data grid so it's ready to be FFTed by taking the extra step of
    /// adding two columns on the right of each row. These columns are for the FFT mathworks
    /// periodicity window.  FFT uses a time window, or a space.
    /// 
    /// This also has method to turn the grid output back into its original size after any
    /// additional computational steps (i.e. downward/upward continuation).
    /// </summary>
    public class GridFFT
    {

        /// <summary>
        /// Calls Geosoft.Desktop.GXNet to perform the FFT on a field data grid.
        /// </summary>
        public static void ForwardPager( ref CPG oPG)                                                       
        {
            // Add two colums to make room for the output.
            oPG.ReAllocate(oPG.iNRows(), oPG.iNCols() + 2);

            // Do the FFT.
            CFFT2.TransPG(oPG, 0);
        }

        /// <summary>
        /// Calls Geosoft.Desktop.GXNet to perform the inverse FFT on a field data
        /// transformed grid.
        /// 
        /// Finally, it removes the last two columns of the grid.  These contain cruft and
        /// can rarely be used without contaminating the resulting array.
        /// </summary>
        /// <param name="oPG"></param>
        public static void InversePager( ref CPG oPG)
        {

            // Inverse FFT
            CFFT2.TransPG(oPG, 1);

            // Remove the cruft
            oPG.ReAllocate(oPG.iNRows(), oPG.iNCols() - 2);
        }
    }
}
