using System;
using System.Diagnostics;
using GeoEngine.Core.GXNet;

namespace Geosoft.GravityAndMagneticsModeling.Utility
{
  public class GridStats
  {

    /// <summary>
    /// Fills a new CST from the pager; the caller owns the returned object and must dispose it.
    /// </summary>
    public static GeoEngine.Core.GXNet.CST GetStatsForPG(GeoEngine.Core.GXNet.CPG pg)
    {
        GeoEngine.Core.GXNet.CST stats = GeoEngine.Core.GXNet.CST.Create();
        pg.Statistics(stats);

        return stats;
    }
    /// <summary>
    /// Statistics are read from the grid file by name; the caller must dispose the returned CST.
    /// </summary>
    public static CST GetStatsForGrid(string gridName)
    {
        CST stats = CST.Create();
        try
        {
            CIMU.GridST(gridName, stats);
        }
        catch
        {
            stats.Dispose();
            throw;
        }

        return stats;

    }
    /// <summary>
    /// Prints the pager's statistics to the console and releases the temporary CST.
    /// </summary>
    public static void WriteStats(GeoEngine.Core.GXNet.CPG pg)
    {
        GeoEngine.Core.GXNet.CST stats = GetStatsForPG(pg);
        WriteStats(stats);

        stats.Dispose();
    }

    public static string StringStats(GeoEngine.Core.GXNet.CPG pg)
    {
        GeoEngine.Core.GXNet.CST stats = GetStatsForPG(pg);
        string statsString = StringStats(stats);
        stats.Dispose();
        return statsString; 
    }

    /// <summary>
    /// Prints the grid name first, so two grids reported one after the other can be told apart.
    /// </summary>
    public static void WriteStats(string gridName)
    {
        GeoEngine.Core.GXNet.CST stats = GetStatsForGrid(gridName);

        System.Console.WriteLine("GridName: " + gridName);

        GridStats.WriteStats(stats);
        stats.Dispose();
    }

    public static void WriteStats(GeoEngine.Core.GXNet.CST  stats )
    {
        // The same info codes (3, 4, 6, 11, 16) are used in LogStats, StringStats and
        // GridStatsMatch; change them together.
        System.Console.WriteLine("min:      " + GridStats.PrettyPrint(stats.rGetInfo(3)));
        System.Console.WriteLine("max:      " + GridStats.PrettyPrint(stats.rGetInfo(4)));
        // It seems that (5) (6) and (7) are mean mode and median, but something might not compute the mode or median.  
        // They would have caused the software to crash earlier, but they can return large numbers that aren't dummies. 
        System.Console.WriteLine("mean:     " + GridStats.PrettyPrint(stats.rGetInfo(6)));
        System.Console.WriteLine("stddev:   " + GridStats.PrettyPrint(stats.rGetInfo(11)));
        System.Console.WriteLine("sum:      " + GridStats.PrettyPrint(stats.rGetInfo(16)));
    }


    public static void LogStats(GeoEngine.Core.GXNet.CST stats)
    {
        Trace.WriteLine("min:      " + GridStats.PrettyPrint(stats.rGetInfo(3)));
        Trace.WriteLine("max:      " + GridStats.PrettyPrint(stats.rGetInfo(4)));
        // It seems that (5) (6) and (7) are mean mode and median, but something might not compute the mode or median.  
        // They would have caused the software to crash earlier, but they can return large numbers that aren't dummies. 
        Trace.WriteLine("mean:     " + GridStats.PrettyPrint(stats.rGetInfo(6)));
        Trace.WriteLine("stddev:   " + GridStats.PrettyPrint(stats.rGetInfo(11)));
        Trace.WriteLine("sum:      " + GridStats.PrettyPrint(stats.rGetInfo(16)));
    }

    /// <summary>
    /// Each line ends in "\r\n", including the last, so the text can be appended directly to other
    /// output.
    /// </summary>
    public static string StringStats(GeoEngine.Core.GXNet.CST stats)
    {
        return "min:      " + GridStats.PrettyPrint(stats.rGetInfo(3)) + "\r\n" +
        "max:      " + GridStats.PrettyPrint(stats.rGetInfo(4)) + "\r\n" +
        // It seems that (5) (6) and (7) are mean mode and median, but something might not compute the mode or median.  
        // They would have caused the software to crash earlier, but they can return large numbers that aren't dummies. 
        "mean:     " + GridStats.PrettyPrint(stats.rGetInfo(6)) + "\r\n" +
        "stddev:   " + GridStats.PrettyPrint(stats.rGetInfo(11)) + "\r\n" +
        "sum:      " + GridStats.PrettyPrint(stats.rGetInfo(16)) + "\r\n" ;
    }

    public static string PrettyPrint(double value)
    {
        System.String formatted = System.String.Empty ;
        // Formats with fixed arguments 5, 12 and 8, so every statistic gets the same layout and
        // columns line up.
        CSTR.IFormatReal(value, ref formatted, 5, 12, 8);
        return formatted; 
    }

    /// <summary>
    /// Prints both grids' statistics only on a mismatch, to show which field differs.
    /// </summary>
    public static bool GridStatsMatchWithReportIfFalse( string grid1, string grid2, int significantDigits)
    {
        bool result = GridStats.GridStatsMatch(grid1, grid2, significantDigits );
        if (!result)
        {
            System.Console.WriteLine(" <<<<  Grid stats differ >>>>"); 
            GridStats.WriteStats(grid1);
            GridStats.WriteStats(grid2);
        }
        return result; 
    }

    /// <summary>
    /// Compares only min, max, mean, stddev and sum after rounding, so grids with different cell
    /// values can still match.
    /// </summary>
    public static bool GridStatsMatch(string grid1, string grid2, int significantDigits)
    {
        CST stats1 = GridStats.GetStatsForGrid(grid1);
        CST stats2 = null;

        int[] fieldIDs = { 3, 4, 6, 11, 16 };

        // The early return inside the loop still passes through finally, so both CST objects are
        // always disposed.
        try
        {
            stats2 = GridStats.GetStatsForGrid(grid2);
            for (int i = 0; i < fieldIDs.Length; i++)
            {
                // Each value is rounded with CMATH.rRound to significantDigits before exact
                // equality, so tiny float noise below that precision is ignored.
                double field1number = CMATH.rRound(stats1.rGetInfo(fieldIDs[i]), significantDigits);
                double field2number = CMATH.rRound(stats2.rGetInfo(fieldIDs[i]), significantDigits);
                if (field1number != field2number)
                {
                    return false;
                }
            }
        }
        finally
        {
            // Take care of dispose:
            if (stats1 != null)
            {
                stats1.Dispose();
            }
            if (stats2 != null)
            {
                stats2.Dispose();
            }
        }
        return true;
    }
  }
}
