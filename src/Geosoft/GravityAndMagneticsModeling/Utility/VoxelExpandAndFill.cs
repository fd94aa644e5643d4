#define TRACE 

using System;
using GeoEngine.Core.GXNet;
using Geosoft.Desktop.GXNet;
using Geosoft.GX.Controls.Helpers;
using System.IO;



namespace Geosoft.GravityAndMagneticsModeling.Utility
{
  public enum ExpandType { Rectangular = 0, Square = 1 }

  public class VoxelExpandAndFill : TranslateClass, IDisposable
  {
    #region Fields
    private GridExpandAndFill gmsExpandAndFill;

    private CVOX voxel = null;
    private CPG voxelPager = null;
    private CPG expandedVoxelPager = null;
    private CIPJ voxelProjection = null;
    private CVV VVx = null;
    private CVV VVy = null;
    private CVV VVz = null;
    private double DX, DY, DZ;
    private int nX, nY;          // voxel size before expansion
    private int expNX, expNY;    // voxel size after expansion
    #endregion
    #region properties
    /// <summary>
    /// Voxel from which we are creating a new target voxel
    /// </summary>
    /// <value>Geosoft VOX full file path.</value>
    public string InputVoxel { get; set; }

    /// <summary>
    /// How much would you like to expand the voxel?
    /// </summary>
    /// <value>Normally 0 - 100%</value>
    public double ExpandPercent { get; set; }

    /// <summary>
    /// Uniform or irregular expansion
    /// </summary>
    public ExpandType ExpandType { get; set; }

    #endregion

    #region constructor
    public VoxelExpandAndFill(string inputVoxel)
    {
      double dummy = 0;

      // get the present voxel characteristics
      // a new voxel evidently owns its own spacing arrays, but we share its IPJ and location
      voxel = CVOX.Create(inputVoxel);
      voxel.GetSimpleLocation(ref dummy, ref dummy, ref dummy, ref DX, ref DY, ref DZ);
      // -1.0e32 here marks a variable cell size, which the constructor rejects for X and Y; Z may
      // still vary.
      if (DX == -1.0e32 || DY == -1.0e32)
      {
        voxel.Dispose();
        throw new ApplicationException(_("unable to accommodate voxels with variable X or Y cell sizes"));
      }
      // Empty spacing arrays that GetLocation fills; they keep the Z spacing for saving a
      // variable-Z voxel.
      VVx = CVV.CreateExt(5, 0);
      VVy = CVV.CreateExt(5, 0);
      VVz = CVV.CreateExt(5, 0);
      voxel.GetLocation(ref dummy, ref dummy, ref dummy, VVx, VVy, VVz);
      voxelProjection = CIPJ.Create();
      if (voxelProjection != null)
        voxel.GetIPJ(voxelProjection);


      // set up our core voxel's pager
      voxelPager = voxel.CreatePG();
      nX = voxelPager.iNCols();
      nY = voxelPager.iNRows();


      // we will manufacture the expanded voxel from scratch
      // our pager is 1 x 1 (or perhaps we should say it will be after first call to CPG.Expand()
      // ultimately the number of slices should match, but we have to manufacture that ourselves in code
      expandedVoxelPager = CPG.Create3D(1, 1, 1, voxelPager.iEType());

      gmsExpandAndFill = new GridExpandAndFill();

    }
    #endregion


    #region methods

    public void Expand()
    {
      // uses CPG.Expand() and the expand and fill UI and parameter group (See the Expand-and-Fill UI "4x Tab" for options.)
      // operates on voxel only
      // may be only one voxel subset because there's only one resolution

      gmsExpandAndFill.LoadFromDefaultParameterGroup();
      // The expansion is read from the default parameter group, not from ExpandPercent or
      // ExpandType.
      CPGU.Expand(voxelPager, expandedVoxelPager, gmsExpandAndFill.dPercentExpansion, gmsExpandAndFill.iShape, 0, 0);
      this.expNX = expandedVoxelPager.iNCols();
      this.expNY = expandedVoxelPager.iNRows();
      // The source pager is released once expanded; Expand cannot be called twice on one instance.
      voxelPager.Dispose();
      voxelPager = null;


    }

    public void FillConstantBackground(double backgroundValue)
    {
      // if they choose this option, they can still select "avoid edge artifacts"
      //   and use the default fill afterwards
      // operates on voxel only
      using (CPGEXP exp = CPGEXP.Create())
      {
        exp.AddPager(expandedVoxelPager, _n("pg"));
        // Only dummy cells get the background value; cells that hold data are left alone. The
        // value is written with a decimal point, whatever the culture.
        exp.DoFormula(string.Format(System.Globalization.CultureInfo.InvariantCulture, _n("pg = pg==DUMMY?{0}:pg;"), backgroundValue), 1024);
      }
    }

    /// <summary>
    /// Fills each slice as a 2D grid on its own, so no values carry between slices.
    /// </summary>
    public void FillDefault()
    {
      // if they choose this option, they can still select "avoid edge artifacts"
      //   and use the default fill afterwards
      int iNSlices = expandedVoxelPager.iNSlices();
      int iNRows = expandedVoxelPager.iNRows();
      int iNCols = expandedVoxelPager.iNCols();
      using (CPG slicePG = CPG.Create(iNRows, iNCols, expandedVoxelPager.iEType()))
      {
        for (int i = 0; i < iNSlices; i++)
        {
          // Copy the current slice, fill at it, and put it back:
          slicePG.CopySubset3D(expandedVoxelPager, 0, 0, 0, i, 0, 0, 1, iNRows, iNCols);
          this.gmsExpandAndFill.FillPager(slicePG);
          expandedVoxelPager.CopySubset3D(slicePG, i, 0, 0, 0, 0, 0, 1, iNRows, iNCols);

        }

      }

    }
    // save the new voxel

    public void SaveVoxel(string voxelFilePath)
    {
      using (CMETA voxelMetadata = CMETA.Create())
      {
        if (voxelProjection != null && voxelMetadata != null)
        {
          // Must run before the voxel is generated, since it writes the shifted origin into
          // voxelProjection.
          ComputeExpandedOrigin();
          if (DX == -1.0e32 || DY == -1.0e32 || DZ == -1.0e32)
          {
            // we use variable X, Y and Z
            CVV xax = CVV.CreateExt(5, expandedVoxelPager.iNCols());
            CVV yax = CVV.CreateExt(5, expandedVoxelPager.iNRows());
            // The expanded X and Y axes are filled with the first source cell size.
            xax.FillReal(VVx.rGetReal(0));
            yax.FillReal(VVy.rGetReal(0));
            using (CVOX expandedVoxel = CVOX.GeneratePGVV(voxelFilePath, expandedVoxelPager, 0, 0, 0, xax, yax, VVz, voxelProjection, voxelMetadata)) { }
            xax.Dispose();
            yax.Dispose();
          }
          else
          {
            // we use constant X, Y and Z
            using (CVOX expandedVoxel = CVOX.GeneratePG(voxelFilePath, expandedVoxelPager, 0, 0, 0, DX, DY, DZ, voxelProjection, voxelMetadata)) { }
          }

          // The pager is released after saving; SaveVoxel works only once per expansion.
          expandedVoxelPager.Dispose();
          expandedVoxelPager = null;

        }
      }
    }

    /// <summary>
    /// Moves the real-world origin by half the added cells along the voxel's rotated X and Y axes,
    /// with Z unchanged.
    /// </summary>
    private void ComputeExpandedOrigin()
    {
      double dx1 = 0, dy1 = 0, dz1 = 0; // base origin
      double rx = 0, ry = 0, rz = 0;   // displacement from expansion
      double dx, dy, dz;        // origin in real coordinates
      double x0 = 0, y0 = 0, z0 = 0;
      double x1 = 0, y1 = 0, z1 = 0;
      double x2 = 0, y2 = 0, z2 = 0;
      double pitch0 = 0;
      double yaw0 = 0, azimuth0 = 0;
      double xscl = 1, yscl = 1, zscl = 1;

      voxel.GetRealLocation(ref dx1, ref dy1, ref dz1, ref x0, ref y0, ref z0, ref x1, ref y1, ref z1, ref x2, ref y2, ref z2);

      // Integer division before scaling. Example: 10 to 15 columns with DX 100 gives rx = 2 * 100
      // = 200.
      rx = (expNX - nX) / 2 * this.DX;
      ry = (expNY - nY) / 2 * this.DY;
      rz = 0;

      dx = dx1 - rx * x0 - ry * x1 - rz * x2;
      dy = dy1 - rx * y0 - ry * y1 - rz * y2;
      dz = dz1 - rx * z0 - ry * z1 - rz * z2;

      // Only when the orientation code is 4 are the existing view angles and scales kept;
      // otherwise zero angles and unit scales are written.
      if (voxelProjection.iGetOrientation() == 4)
      {
        double dummy = 0;
        voxelProjection.Get3DView(ref dummy, ref dummy, ref dummy, ref yaw0, ref pitch0, ref azimuth0, ref xscl, ref yscl, ref zscl);
      }

      voxelProjection.Set3DView(dx, dy, dz, yaw0, pitch0, azimuth0, xscl, yscl, zscl);

    }

    public void Dispose()
    {
      if (this.voxel != null) this.voxel.Dispose();
      if (this.voxelPager != null) this.voxelPager.Dispose();
      if (this.expandedVoxelPager != null) this.expandedVoxelPager.Dispose();
      if (this.voxelProjection != null) this.voxelProjection.Dispose();
      if (this.VVx != null) this.VVx.Dispose();
      if (this.VVy != null) this.VVy.Dispose();
      if (this.VVz != null) this.VVz.Dispose();
    }

    #endregion

  }

}
