using System;
using GeoEngine.Core.GXNet;
using Geosoft.Desktop.GXNet;


namespace Geosoft.GravityAndMagneticsModeling.Utility
{
  public class PagerTools
  {
    /// <summary>
    /// Determines if the two pagers contain the same type (single, double etc).
    /// </summary>
    public static bool TypesMatch(ref CPG pgA, ref CPG pgB)
    {
      if (pgA.iEType() != pgB.iEType()) return false;
      return true;
    }

    /// <summary>
    /// Determines if the two pagers contain the same number of rows.
    /// </summary>
    public static bool RowsMatch(ref CPG pgA, ref CPG pgB)
    {
      if (pgA.iNRows() != pgB.iNRows()) return false;
      return true;
    }

    /// <summary>
    /// Determines if the two pagers contain the same number of columns.
    /// </summary>
    public static bool ColsMatch(ref CPG pgA, ref CPG pgB)
    {
      if (pgA.iNCols() != pgB.iNCols()) return false;
      return true;
    }

    /// <summary>
    /// Determines if the two pagers contain the same number of rows and columns.
    /// </summary>
    public static bool SizeMatch(ref CPG pgA, ref CPG pgB)
    {
      if (!RowsMatch(ref pgA, ref pgB)) return false;
      if (!ColsMatch(ref pgA, ref pgB)) return false;
      return true;
    }

    /// <summary>
    /// Note: does NOT check the slice size.
    /// </summary>
    public static bool PagersMatch(ref CPG pgA, ref CPG pgB, double tolerance)
    {
      // Check the rows and cols and type:
      if (!TypesMatch(ref pgA, ref pgB) || !SizeMatch(ref pgA, ref pgB)) return false;
      CPG pgC = null;
      CPGEXP p = null;
      try
      {
        // Temporary pager the same shape and type as pgA, to hold the cell-by-cell difference b -
        // a.
        pgC = CPG.Create(pgA.iNRows(), pgA.iNCols(), pgA.iEType());
        // Difference grids:
        p = CPGEXP.Create();
        p.AddPager(pgA, "a");
        p.AddPager(pgB, "b");
        p.AddPager(pgC, "c");
        p.DoFormula("c=b-a;", 1024);
        // Get the min and max:
        Double dMin = 0.0, dMax = 0.0;
        pgC.Range(ref dMin, ref dMax);
        // Both ends of the difference range must be strictly inside the tolerance; a tolerance of
        // zero can never match.
        if (Math.Abs(dMin) < tolerance && Math.Abs(dMax) < tolerance) return true;
        return false;
      }
      finally
      {
        // Both temporaries are released even if DoFormula or Range throws.
        if (pgC != null) pgC.Dispose();
        if (p != null) p.Dispose();
      }

    }
  }
}
