/*
 * Runs PaperII.Main end to end on grids it writes and checks the output grid cell by cell. The
 * expected value is the Bouguer slab minus G times the sum of the three correction grids Main
 * leaves in the working folder. It also checks the usage message shown on bad arguments. The tests
 * run one at a time, since they change the current directory and the console output.
 */
using System;
using System.IO;
using Geosoft.GravityAndMagneticsModeling.Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GMS3DTaylor.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void MainSavesTheGravityOfTheTopography()
        {
            // NewFolder also makes the new folder current, which is why the correction grids can
            // then be read by bare file name.
            string folder = TestData.NewFolder();
            double[,] topo = TestData.Hill(16);
            string topoFile = TestData.WriteGrid(Path.Combine(folder, "topo.grd"), topo, 100.0);
            string densityFile = TestData.WriteGrid(Path.Combine(folder, "density.grd"), TestData.Grid(16, 16, (r, c) => 2.67), 100.0);
            string outFile = Path.Combine(folder, "gravity.grd");

            Assert.Equal(0, PaperII.Main(new[] { topoFile, densityFile, outFile }));

            int n;
            double[,] gravity = GridIO.ReadSquareGridToArray(outFile, out n);
            double[,] exterior = GridIO.ReadSquareGridToArray("Exterior_OI.grd", out n);
            double[,] annular = GridIO.ReadSquareGridToArray("Annular_OI.grd", out n);
            double[,] interior = GridIO.ReadSquareGridToArray("Interior_OI.grd", out n);
            Assert.Equal(100.0, new GSGridInfo(outFile).DX);
            for (int r = 0; r < 16; r++)
            {
                for (int c = 0; c < 16; c++)
                {
                    double slab = TestData.Slab(2.67, topo[r, c]);
                    double correction = PhysCons.G * (exterior[r, c] + annular[r, c] + interior[r, c]);
                    Assert.Equal(slab - correction, gravity[r, c], 9);
                }
            }
            // On the hilltop the terrain correction lowers the slab value by a small part.
            double top = TestData.Slab(2.67, topo[8, 8]);
            // Cell (8, 8) lies half a cell from the centre 7.5 on each axis, so its height is 500
            // + 150·e^-0.05 ≈ 642.7.
            Assert.InRange(gravity[8, 8], 0.9 * top, top);
        }

        [Fact]
        public void WrongArgumentCountPrintsUsage()
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Assert.Equal(1, PaperII.Main(new[] { "topo.grd" }));
            Assert.Contains("PaperII <topography grid> <density grid> <output grid>", output.ToString());
        }
    }
}
