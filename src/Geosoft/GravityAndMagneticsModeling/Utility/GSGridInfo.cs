#define TRACE 

using System;
using GeoEngine.Core.GXNet;
using Spatial.Geometry;

namespace Geosoft.GravityAndMagneticsModeling.Utility
{
    /// <summary>
    /// This class was created to facilitate copying the settings from one grid 
    /// and creating a new grid with different dimensions. 
    /// Example: when expanding a grid, we need to copy the settings (projection, spacing, rotation, etc), 
    /// but the grid will be larger.
    /// Expected Usage: Load the info, modify the desired properties, save the grid. 
    /// </summary>
    public class GSGridInfo : IDisposable
    {
        /// <summary>
        /// Initializes the Coordinate system to "Unknown"
        /// chracter size, datum, meridian etc all default. 
        /// </summary>
        public GSGridInfo()
        {
            // Starts as a 1 x 1 grid with unit spacing at the origin, so a default object still
            // describes a valid grid.
            this.oIPJ = CIPJ.Create();

            this.OriginX = 0;
            this.OriginY = 0;
            this.DX = 1;
            this.DY = 1;
            this.Rot = 0;
            this.iNX = 1;
            this.iNY = 1;
            this.iKX = 1;
        }

        /// <summary>
        /// Loads the information from the given IMG, except data, the image class does all the hard work here. 
        /// </summary>
        /// <param name="oIMG"></param>
        public GSGridInfo(ref CIMG oIMG)
        {
            this.LoadFromIMG(ref oIMG);
        }

        public GSGridInfo(string gridFileName)
        {
            CIMG oIMG = null;
            try
            {
                // The file is opened only to read settings; it is disposed in finally even when
                // LoadFromIMG throws.
                oIMG = CIMG.CreateFile(-32767, gridFileName, 0);
                this.LoadFromIMG(ref oIMG);
            }
            finally
            {
                if (oIMG != null)
                {
                    oIMG.Dispose();
                }
            }
        }

        /// <summary>
        /// Revised the load from IMG in the constructor so it could be called externally.
        /// </summary>
        /// <param name="oIMG"></param>
        public void LoadFromIMG(ref CIMG oIMG)
        {
            // A fresh CIPJ is made on every load; an old one is disposed first.
            if (this.oIPJ != null) { this.oIPJ.Dispose(); }
            this.oIPJ = CIPJ.Create();
            oIMG.GetIPJ(this.oIPJ);

            double x_origin = 0;
            double y_origin = 0;
            double dx = 0;
            double dy = 0;
            double rot = 0;

            // GetInfo fills the values in the order dx, dy, x origin, y origin, rotation.
            oIMG.GetInfo(ref dx, ref dy, ref x_origin, ref y_origin, ref rot);

            this.OriginX = x_origin;
            this.OriginY = y_origin;
            this.DX = dx;
            this.DY = dy;
            this.Rot = rot;

            this.iNX = oIMG.iNX();
            this.iNY = oIMG.iNY();
            this.iKX = oIMG.iQueryKX();
        }
        /// <summary>
        /// Copies the conents of this and changes NX and NY, it also adjusts the origin accordingly. The origin is 
        /// adjusted so the new grid will be centered correctly (the middle of the small grid will
        /// bve the middle of the large grid)
        /// </summary>
        /// <param name="Cols">New Number of Columns (original number + any dummies)</param>
        /// <param name="Rows">New Number of Rows (original number + any dummies)</param>
        /// <returns>The new GSGridInfo with new origin and Nx and NY</returns>
        public GSGridInfo CopyAndMoveOrigin(int Cols, int Rows)
        {
            GSGridInfo ogsiNew = new GSGridInfo();
            // The projection is copied into the new object's own oIPJ, so each can be disposed alone.
            this.oIPJ.Copy(ogsiNew.oIPJ);
            ogsiNew.DX = this.DX;
            ogsiNew.DY = this.DY;
            ogsiNew.Rot = this.Rot;

            ogsiNew.iNX = Cols;
            ogsiNew.iNY = Rows;
            ogsiNew.iKX = this.iKX;

            // With rotation, the shift is along the grid axes, so the origin is unrotated, moved,
            // then rotated back.
            if (ogsiNew.Rot != 0)
            {
                // handles rotation
                // we need to unroate the origin, back calculate the new origin using the appropriate distance (origin + deltax), then rotate that back
                IPoint oPoint = new Point3D() { X = this.OriginX, Y = this.OriginY };
                oPoint = oPoint.RotateIn2d(0 - ogsiNew.Rot); // unrotate the point

                // (Cols - iNX) / 2 is integer division, done before multiplying by the cell size.
                oPoint.X = oPoint.X - ((Cols - this.iNX) / 2) * this.DX;
                oPoint.Y = oPoint.Y - ((Rows - this.iNY) / 2) * this.DY; // recompute the unrotated new origin

                oPoint = oPoint.RotateIn2d(ogsiNew.Rot); // rerotate the point
                ogsiNew.OriginX = oPoint.X;
                ogsiNew.OriginY = oPoint.Y;
            }
            else
            {
                ogsiNew.OriginX = this.OriginX - ((Cols - this.iNX) / 2) * this.DX;
                ogsiNew.OriginY = this.OriginY - ((Rows - this.iNY) / 2) * this.DY;
            }
            return ogsiNew;
        }

        /// <summary>
        /// Copies the conents of this and changes NX and NY to the size of the given grid, but keeps the same cell size. It also adjusts the 
        /// origin accordingly. 
        /// </summary>
        /// <param name="oPG">The input grid</param>
        /// <returns>The new GSGridInfo with new origin and Nx and NY</returns>
        public GSGridInfo CopyAndMoveOrigin(ref CPG oPG)
        {
            return this.CopyAndMoveOrigin(oPG.iNCols(), oPG.iNRows());
        }
        #region Disposable Pattern

        private bool disposed = false;
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.oIPJ != null)
                    {
                        this.oIPJ.Dispose();
                    }
                }
            }
            // Set outside the check, so repeated Dispose calls are harmless.
            this.disposed = true;
        }
        #endregion

        public CIPJ oIPJ { get; set; }
        public double OriginX { get; set; }
        public double OriginY { get; set; }
        public double DX { get; set; }
        public double DY { get; set; }
        public double Rot { get; set; }
        public int iNX { get; set; }
        public int iNY { get; set; }
        public int iKX { get; set; }
    }


}
