using System;
using System.IO;
using GeoEngine.Core.GXNet;
using Geosoft.GravityAndMagneticsModeling.Utility;

namespace GMS3DTaylor.Tests
{
    /// <summary>
    /// Grids the tests make, and a fresh working folder for the files the code writes.
    /// </summary>
    internal static class TestData
    {
        internal static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "PaperIITests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            return folder;
        }

        internal static double[,] Grid(int rows, int cols, Func<int, int, double> value)
        {
            double[,] grid = new double[rows, cols];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    grid[r, c] = value(r, c);
            return grid;
        }

        /// <summary>
        /// A 150 high hill on a 500 plain, centred on the grid.
        /// </summary>
        internal static double[,] Hill(int n)
        {
            double centre = (n - 1) / 2.0;
            return Grid(n, n, (r, c) => 500.0 + 150.0 * Math.Exp(-((r - centre) * (r - centre) + (c - centre) * (c - centre)) / 10.0));
        }

        /// <summary>
        /// The simple Bouguer slab value 2·π·G·ρ·h.
        /// </summary>
        internal static double Slab(double density, double height)
        {
            return 2.0 * Math.PI * PhysCons.G * density * height;
        }

        internal static string WriteGrid(string file, double[,] values, double cellSize)
        {
            using (GSGridInfo info = new GSGridInfo { iNX = values.GetLength(1), iNY = values.GetLength(0), DX = cellSize, DY = cellSize })
            {
                ArrayTools.ArrayToGridfile(ref values, info, file);
            }
            return file;
        }

        internal static CPG Pager(double[,] values)
        {
            return PaperII.oPGArrayToCPG(ref values);
        }
    }
}
