using System;
using Geosoft.GravityAndMagneticsModeling.Blakely;
using Geosoft.GravityAndMagneticsModeling.Utility;
using Spatial.Geometry;
using Xunit;

namespace GMS3DTaylor.Tests
{
    public class GravityTests
    {
        [Fact]
        public void FlatTopographyHasNoTerrainCorrectionAndTheSlabGravity()
        {
            TestData.NewFolder();
            double[,] topo = TestData.Grid(12, 12, (r, c) => 500.0);
            double[,] density = TestData.Grid(12, 12, (r, c) => 2.67);
            PaperII paper = new PaperII();

            double[,] correction = paper.daaCalculateTC(ref topo, ref density);
            double[,] gravity = paper.daaCalculateGravity(ref topo, ref density);

            foreach (double value in correction) Assert.Equal(0.0, value, 9);
            foreach (double value in gravity) Assert.Equal(TestData.Slab(2.67, 500.0), value, 9);
        }

        [Fact]
        public void SimpleBouguerIsTheSlabOfEachCell()
        {
            double[,] topo = TestData.Grid(3, 4, (r, c) => 100.0 * r + c);
            double[,] density = TestData.Grid(3, 4, (r, c) => 2.0 + 0.1 * c);
            double[,] bouguer = new PaperII().daaCalculateSimpleBouguerGravity(ref topo, ref density);
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 4; c++)
                    Assert.Equal(TestData.Slab(density[r, c], topo[r, c]), bouguer[r, c], 12);
        }

        [Fact]
        public void ReliefGivesAPositiveCorrectionFromAllThreeParts()
        {
            TestData.NewFolder();
            double[,] topo = TestData.Hill(16);
            double[,] density = TestData.Grid(16, 16, (r, c) => 2.67);
            PaperII paper = new PaperII { iAnnularSize = 3 };

            double[,] correction = paper.daaCalculateTC(ref topo, ref density);

            double[,] relief = PaperII.daaRemoveAverage(ref topo);
            double[,] exterior = paper.daaCalculateExterior(ref relief, ref density);
            double[,] annular = PaperII.daaCalculateAnnular(ref relief, ref density, paper.iAnnularSize, paper.dCellSize, paper.dAccuracy);
            double[,] neighbours = paper.GBoxNeighborsTC(ref relief, ref density);
            Assert.Equal(300.0, paper.dA);
            foreach (double value in correction) Assert.True(value >= 0.0 && !double.IsInfinity(value));
            Assert.True(exterior[8, 8] > 0.0 && annular[8, 8] > 0.0 && neighbours[8, 8] > 0.0);
            Assert.Equal(PhysCons.G * (exterior[8, 8] + annular[8, 8] + neighbours[8, 8]), correction[8, 8], 9);

            double[,] gravity = paper.daaCalculateGravity(ref topo, ref density);
            Assert.Equal(TestData.Slab(2.67, topo[8, 8]) - correction[8, 8], gravity[8, 8], 9);
        }

        [Fact]
        public void OldInterfacesGiveFiniteGravityBelowTheSlab()
        {
            TestData.NewFolder();
            double[,] topo = TestData.Hill(12);
            double[,] density = TestData.Grid(12, 12, (r, c) => 2.67);
            PaperII paper = new PaperII();

            double[,] gravity = paper.daaCalculateGravity_OldInterface(ref topo, ref density, new GridExpandAndFill());

            foreach (double value in gravity) Assert.False(double.IsNaN(value) || double.IsInfinity(value));
            Assert.InRange(gravity[6, 6], 0.9 * TestData.Slab(2.67, topo[6, 6]), TestData.Slab(2.67, topo[6, 6]));
        }

        [Fact]
        public void InteriorTermTakesTheDensityOfItsOwnCell()
        {
            double[,] topo = TestData.Hill(8);
            double[,] uniform = TestData.Grid(8, 8, (r, c) => 1.0);
            double[,] varied = TestData.Grid(8, 8, (r, c) => r == 3 && c == 3 ? 2.0 : 1.0);

            double[,] expected = PaperII.daaCalculateInterior(ref topo, ref uniform, 100.0);
            double[,] interior = PaperII.daaCalculateInterior(ref topo, ref varied, 100.0);

            Assert.NotEqual(0.0, expected[3, 3]);
            Assert.Equal(2.0 * expected[3, 3], interior[3, 3], 12);
            Assert.Equal(expected[4, 4], interior[4, 4], 12);
            Assert.Equal(expected[2, 2], interior[2, 2], 12);
        }

        [Fact]
        public void SteepnessMeasures()
        {
            // Lag-2 differences of 40 (along a row) and 30 (down a column) meet at cell [2, 2].
            double[,] topo = TestData.Grid(5, 5, (r, c) => r == 2 && c == 0 ? -40.0 : r == 0 && c == 2 ? -30.0 : 0.0);
            double[,] flat = TestData.Grid(5, 5, (r, c) => 7.0);

            Assert.Equal(0.0625, PaperII.dEstimateTerrainSteepness(ref topo, 2, 200.0), 12);
            Assert.Equal(1.0e-30, PaperII.dEstimateTerrainSteepness(ref flat, 2, 200.0));
            Assert.Equal(0.08, PaperII.dEstimateTerrainSteepnessGeo(ref topo, 2, 200.0), 12);
            Assert.Equal(2.5e-5, PaperII.dEstimateTerrainSteepness2(ref topo, 2, 200.0), 12);
            Assert.Equal(0.2, PaperII.dMaximumScaledSlope(ref topo, 2, 200.0), 12);
            Assert.Equal(1.0e-30, PaperII.dMaximumScaledSlope(ref flat, 2, 200.0));

            TerrainSteepness steepness = new TerrainSteepness(ref topo, 1, 100.0);
            Assert.Equal(3200.0, steepness.ComputeSteepness(2, 200.0));
            Assert.Equal(3200.0, steepness.MaxSteepness);
            Assert.Equal(0.0, new TerrainSteepness(ref flat, 2, 200.0).ComputeSteepness());
        }

        [Fact]
        public void WaveNumbersAreShiftedToZeroAtTheCornerAndFolded()
        {
            double[,] k = PaperII.GenerateWaveNumberMagnitudes(200.0, 8, 8, 100.0);
            Assert.Equal(0.0, k[4, 4]);
            Assert.Equal(Math.Sqrt(2.0) * 2.0 * Math.PI, k[0, 0], 9);
            PaperII.FftShift(ref k);
            Assert.Equal(0.0, k[0, 0]);
            Assert.Equal(Math.PI / 2.0, k[0, 1], 9);
            Assert.Equal(Math.PI / 2.0, k[7, 0], 9);

            double[,] columns = TestData.Grid(2, 6, (r, c) => c);
            PaperII.FoldFrequencies(ref columns);
            Assert.Equal(new double[] { 0, 0, 1, 1, 2, 2 }, new[] { columns[1, 0], columns[1, 1], columns[1, 2], columns[1, 3], columns[1, 4], columns[1, 5] });
        }

        [Fact]
        public void KernelComesFromTheGtildeTable()
        {
            double[,] x = { { 0.0, 0.1, 0.15 } };
            PaperII.ConstructTransformByInterpolation(1, 200.0, ref x);
            double prefactor = 2.0 * Math.PI / 200.0;
            Assert.Equal(prefactor, x[0, 0], 12);
            Assert.Equal(prefactor * 0.9025, x[0, 1], 12);
            Assert.InRange(x[0, 2], prefactor * 0.80999, prefactor * 0.9025);

            double[,] tooLarge = { { 33.0 } };
            double[,] negative = { { -1.0 } };
            Assert.Throws<ApplicationException>(() => PaperII.ConstructTransformByInterpolation(1, 200.0, ref tooLarge));
            Assert.Throws<ApplicationException>(() => PaperII.ConstructTransformByInterpolation(1, 200.0, ref negative));

            PaperII paper = new PaperII { iAnnularSize = 3 };
            Assert.Equal(0.9025, paper.dLookupGTilde(1, 0.1));
            Assert.Equal(0.0, paper.dLookupGTilde(1, 0.15));
            Assert.Equal(0.266, paper.BenderOrszag(3.0, 1), 3);
            Assert.Equal(-0.266, paper.BenderOrszag(1), 3);
        }

        [Fact]
        public void BothKernelBuildersGiveTheSamePager()
        {
            var kernel = PaperII.oPGcalculate2DFFTofLSubN(2, 200.0, 10, 8, 100.0);
            var oldKernel = PaperII.Old_oPGcalculate2DFFTofLSubN(2, 200.0, 10, 8, 100.0);
            Assert.Equal(8, kernel.iNRows());
            Assert.Equal(10, kernel.iNCols());
            Assert.True(PagerTools.PagersMatch(ref kernel, ref oldKernel, 1e-12));
        }

        [Fact]
        public void PrismGravity()
        {
            GBoxCoreCalculations gbox = new GBoxCoreCalculations();
            Point3D origin = new Point3D();
            Prism slab = new Prism();
            slab.TopLeft.X = -1e6; slab.TopLeft.Y = -1e6; slab.TopLeft.Z = 0.0;
            slab.BottomRight.X = 1e6; slab.BottomRight.Y = 1e6; slab.BottomRight.Z = 10.0;
            Assert.Equal(2.0 * Math.PI * 10.0, gbox.GetGravityResponseOfPrismAtObservationPoint(slab, origin), 3);

            // The half cell beside the point, reaching 30 below it or 30 above it.
            Prism neighbour = PaperII.HalfCellNeighbor(100.0);
            neighbour.BottomRight.Z = 30.0;
            double below = gbox.GetGravityResponseOfPrismAtObservationPoint(neighbour, origin);
            neighbour.BottomRight.Z = -30.0;
            Assert.Equal(4.68282, below, 4);
            Assert.Equal(below, gbox.GetGravityResponseOfPrismAtObservationPoint(neighbour, origin), 12);
        }
    }
}
