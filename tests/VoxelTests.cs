/*
 * Writes small voxels through the GX API, runs VoxelExpandAndFill on them with settings placed in
 * CSYS, and reads the saved result back. It checks the result's size, its values, and that the
 * real positions of the original cells do not move. Other tests check that a voxel with unequal
 * cell sizes is refused and how VoxelUtilities reads azimuth and origin from a projection. The
 * constructor gives every test a new working folder, so the relative file names of different tests
 * stay apart.
 */
using System;
using System.Globalization;
using System.Threading;
using GeoEngine.Core.GXNet;
using Geosoft.Desktop.GXNet;
using Geosoft.GravityAndMagneticsModeling.Utility;
using Xunit;

namespace GMS3DTaylor.Tests
{
    public class VoxelTests
    {
        public VoxelTests()
        {
            TestData.NewFolder();
        }

        /// <summary>
        /// A 4 x 3 x 2 voxel of 100 x 50 x 20 cells, its values 100 * slice + 10 * row + column.
        /// </summary>
        private static void WriteVoxel(string file, double azimuth)
        {
            CPG pg = CPG.Create3D(2, 3, 4, 5);
            using (CPG slice = CPG.Create(3, 4, 5))
            {
                for (int k = 0; k < 2; k++)
                {
                    // Each cell gets 100·slice + 10·row + column, so the largest value is 123, at
                    // slice 1, row 2, column 3. The filled slice is then copied into slice k of
                    // the 3D pager.
                    slice.Copy(TestData.Pager(TestData.Grid(3, 4, (r, c) => 100 * k + 10 * r + c)));
                    pg.CopySubset3D(slice, k, 0, 0, 0, 0, 0, 1, 3, 4);
                }
            }
            using (CIPJ ipj = CIPJ.Create())
            using (CMETA meta = CMETA.Create())
            {
                ipj.Set3DView(1000.0, 2000.0, -50.0, 0.0, 0.0, azimuth, 1.0, 1.0, 1.0);
                // RealPosition assumes the cell sizes 100, 50 and 20 passed here. The returned
                // voxel is disposed at once, since only the file is needed.
                CVOX.GeneratePG(file, pg, 0.0, 0.0, 0.0, 100.0, 50.0, 20.0, ipj, meta).Dispose();
            }
        }

        private static double[] RealPosition(CVOX vox, int col, int row, int slice)
        {
            double[] p = new double[12];
            vox.GetRealLocation(ref p[0], ref p[1], ref p[2], ref p[3], ref p[4], ref p[5], ref p[6], ref p[7], ref p[8], ref p[9], ref p[10], ref p[11]);
            double[] position = new double[3];
            // GetRealLocation gives an origin followed by three axis vectors. The position is the
            // origin plus each index times its cell size along its axis, so the azimuth is taken
            // into account.
            for (int i = 0; i < 3; i++)
                position[i] = p[i] + col * 100.0 * p[3 + i] + row * 50.0 * p[6 + i] + slice * 20.0 * p[9 + i];
            return position;
        }

        private static double[,] Slice(CPG pg, int slice)
        {
            using (CPG slicePG = CPG.Create(pg.iNRows(), pg.iNCols(), 5))
            {
                slicePG.CopySubset3D(pg, 0, 0, 0, slice, 0, 0, 1, pg.iNRows(), pg.iNCols());
                return PaperII.daaCPGToArray(slicePG);
            }
        }

        [Theory]
        [InlineData(0.0)]
        [InlineData(30.0)]
        public void ExpandedVoxelKeepsTheOriginalCellsInPlace(double azimuth)
        {
            WriteVoxel("in.vox", azimuth);
            CSYS.SetString("NGA_3MODEL", "NAME", "model");
            CSYS.SetReal("GMSEXPFILL", "EXPANSION_PCT", 100.0);
            CSYS.SetInt("GMSEXPFILL", "EXPANSION_SHAPE", 0);

            using (VoxelExpandAndFill expandFill = new VoxelExpandAndFill("in.vox"))
            {
                expandFill.Expand();
                expandFill.FillDefault();
                expandFill.SaveVoxel("out.vox");
            }

            using (CVOX original = CVOX.Create("in.vox"))
            using (CVOX expanded = CVOX.Create("out.vox"))
            {
                CPG pg = expanded.CreatePG();
                // With 100 percent expansion, rows grow from 3 to 6 and columns from 4 to 8, while
                // the 2 slices stay.
                Assert.Equal(new[] { 2, 6, 8 }, new[] { pg.iNSlices(), pg.iNRows(), pg.iNCols() });
                double min = 0, max = 0;
                pg.Range(ref min, ref max);
                // The default fill stays within the original range of 0 to 123.
                Assert.InRange(min, 0.0, 123.0);
                Assert.InRange(max, 0.0, 123.0);

                // Cell (column 3, row 2, slice 1) of the original is (5, 3, 1) in the expanded one.
                Assert.Equal(123.0, Slice(pg, 1)[3, 5]);
                // Columns move from 3 to 5 and rows from 2 to 3. Equal real positions under both
                // azimuths show that the origin moved along the rotated axes.
                double[] before = RealPosition(original, 3, 2, 1);
                double[] after = RealPosition(expanded, 5, 3, 1);
                for (int i = 0; i < 3; i++) Assert.Equal(before[i], after[i], 6);
            }
        }

        [Fact]
        public void ConstantBackgroundFillsOnlyTheBorder()
        {
            WriteVoxel("in.vox", 0.0);
            CSYS.SetString("NGA_3MODEL", "NAME", "model");
            CSYS.SetReal("GMSEXPFILL", "EXPANSION_PCT", 50.0);
            CSYS.SetInt("GMSEXPFILL", "EXPANSION_SHAPE", 1);

            using (VoxelExpandAndFill expandFill = new VoxelExpandAndFill("in.vox"))
            {
                expandFill.Expand();
                // A comma decimal culture must not change the formula's number.
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                // The finally block restores the thread's culture even when the fill throws, so
                // later tests on the thread keep their own culture.
                try { expandFill.FillConstantBackground(-7.5); }
                finally { Thread.CurrentThread.CurrentCulture = culture; }
                expandFill.SaveVoxel("out.vox");
            }
            using (CVOX expanded = CVOX.Create("out.vox"))
            {
                double[,] slice = Slice(expanded.CreatePG(), 1);
                Assert.Equal(new[] { 6, 6 }, new[] { slice.GetLength(0), slice.GetLength(1) });
                Assert.Equal(-7.5, slice[0, 0]);
                Assert.Equal(-7.5, slice[5, 5]);
                // The original value 100 at row 0, column 0 lands one row and one column in, at
                // [1, 1], and 123 lands at [3, 4]; the corners are border cells.
                Assert.Equal(100.0, slice[1, 1]);
                Assert.Equal(123.0, slice[3, 4]);
            }
        }

        [Fact]
        public void VoxelWithVariableXCellsIsRefused()
        {
            using (CVV x = CVV.CreateExt(5, 0))
            using (CVV y = CVV.CreateExt(5, 0))
            using (CVV z = CVV.CreateExt(5, 0))
            {
                x.SetReal(0, 10.0);
                // Two x cells of 10 and 20 make the x spacing unequal; they match the two columns
                // of the pager below.
                x.SetReal(1, 20.0);
                y.SetReal(0, 10.0);
                z.SetReal(0, 10.0);
                CVOX.GeneratePGVV("variable.vox", CPG.Create3D(1, 1, 2, 5), 0, 0, 0, x, y, z, CIPJ.Create(), CMETA.Create()).Dispose();
            }
            Assert.Throws<ApplicationException>(() => new VoxelExpandAndFill("variable.vox"));
        }

        [Fact]
        public void VoxelAzimuthAndRealOrigin()
        {
            using (CIPJ ipj = CIPJ.Create())
            {
                double x = 0, y = 0, z = 0;
                VoxelUtilities.ComputeOriginInRealCoOrdinates(ipj, ref x, ref y, ref z);
                Assert.Equal(new[] { 0.0, 0.0, 0.0 }, new[] { x, y, z });
                // With no 3D view set, the origin stays at zero and the azimuth comes back as
                // -1.0e32.
                Assert.Equal(-1.0e32, VoxelUtilities.GetVoxelAzimuth(ipj));

                ipj.Set3DView(1000.0, 2000.0, -50.0, 0.0, 0.0, 30.0, 1.0, 1.0, 1.0);
                Assert.Equal(30.0, VoxelUtilities.GetVoxelAzimuth(ipj));
                VoxelUtilities.ComputeOriginInRealCoOrdinates(ipj, ref x, ref y, ref z);
                Assert.Equal(new[] { 1000.0, 2000.0, -50.0 }, new[] { x, y, z });
                // A second call, with x, y and z already holding the origin, gives the same
                // result, so the inputs are overwritten rather than added to.
                VoxelUtilities.ComputeOriginInRealCoOrdinates(ipj, ref x, ref y, ref z);
                Assert.Equal(new[] { 1000.0, 2000.0, -50.0 }, new[] { x, y, z });
                Assert.Equal(4, ipj.iGetOrientation());
            }
        }
    }
}
