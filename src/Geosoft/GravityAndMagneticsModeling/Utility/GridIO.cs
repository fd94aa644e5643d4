using System;
using System.Linq;

// Geoengine core
using GeoEngine.Core.GXNet;

// Geoengine Desktop
using Geosoft.Desktop.GXNet;

// Gx namespace is for general methods that are port-independent
using Geosoft.GmsCoreGx3d;
using Geosoft.GxNet;


namespace Geosoft.GravityAndMagneticsModeling.Utility
{
    public class GridIO
    {
        /// <summary>
        /// Use Geosoft's classes to read a gridfile's data into an array.
        /// </summary>
        public static double[,] ReadSquareGridToArray(string strFileName, out int iModelSize)
        {
            CIMG oImg = null;
            double[,] daaGrid = null;
            iModelSize = 0;

            try
            {
                oImg = CIMG.CreateFile(5, strFileName, 0);
                // Only square grids are accepted, because the array and iModelSize have a single
                // size.
                if (oImg.iNX() != oImg.iNY()) { throw new System.ApplicationException("Input IMG must be square"); }
                // iModelSize stays 0 when the open or the check throws, since it was set
                // beforehand.
                iModelSize = oImg.iNX();  // in this case, that the x dim is same as y dim
                daaGrid = new double[iModelSize, iModelSize];
                using (CVV oV = CVV.CreateExt(5, iModelSize))
                {
                    // The IMG is transposed with respect to the data in DOTNET space.
                    for (int ydx = 0; ydx < iModelSize; ++ydx)
                    {
                        // Read each row, inserting into a row of the data model
                        oImg.ReadV(ydx, 0, 0, oV);
                        for (int xdx = 0; xdx < iModelSize; ++xdx)
                        {
                            // Row ydx of the file is stored in daaGrid[ydx, ...], so the first
                            // index is the row.
                            daaGrid[ydx, xdx] = oV.rGetReal(xdx);
                        }
                    }
                }
            }
            finally
            {
                if (oImg != null) { oImg.Dispose(); }
            }

            return daaGrid;
        }

        /// <summary>
        /// Use Geosoft classes to write an array into a gridfile.
        /// Note that this does not transpose the stored data; interior GxMag 
        /// calculation knowledge (JobDescr.kx) is required for that operation (this class knows nothing about that).
        /// </summary>
        public static void WriteSquareArrayToGrid(string strFileName, double[,] oArray, int iModelSize)
        {
            CIMG oImg = null;

            try
            {
                // Create the output grid
                oImg = CIMG.CreateNewFile(5, 1, iModelSize, iModelSize, strFileName);        // (1)==> X first, (0)==> Y first
                using (CVV oV = CVV.CreateExt(5, iModelSize))
                {
                    // The IMG is transposed with respect to the data in DOTNET space.
                    for (int ydx = 0; ydx < iModelSize; ++ydx)
                    {
                        for (int xdx = 0; xdx < iModelSize; ++xdx)
                        {
                            // Writes exactly the rows that ReadSquareGridToArray reads, so reading
                            // a file and writing it back keeps the layout.
                            oV.SetReal(xdx, oArray[ydx, xdx]);
                        }
                        oImg.WriteV(ydx, 0, 0, oV);
                    }
                }
            }
            finally
            {
                if (oImg != null) { oImg.Dispose(); }
            }
        }

        /// <summary>
        /// Write an array to a img.  Use oIMGtemplage as a template for
        /// CreateOutFile.  oArray is square of size iModelSize.
        /// </summary>
        public static void WriteSquareArrayToGrid(string strFileName, double[,] oArray, int iModelSize, CIMG oIMGtemplate)
        {
            CIMG oImg = null;

            try
            {
                // The output takes its layout and georeferencing from the template.
                oImg = CIMG.CreateOutFile(5, strFileName, oIMGtemplate);        // the template determines the grid layout
                using (CVV oV = CVV.CreateExt(5, iModelSize))
                {
                    // The IMG is transposed with respect to the data in DOTNET space.
                    for (int ydx = 0; ydx < iModelSize; ++ydx)
                    {
                        for (int xdx = 0; xdx < iModelSize; ++xdx)
                        {
                            oV.SetReal(xdx, oArray[ydx, xdx]);
                        }
                        oImg.WriteV(ydx, 0, 0, oV);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are shown to the user and thrown on, so the caller knows the write failed.
                System.Windows.Forms.MessageBox.Show(e.ToString());
                throw;
            }

            finally
            {
                if (oImg != null) { oImg.Dispose(); }
            }
        }

        /// <summary>
        /// Write an array to a img.  Use templareGrid gridfile as a template for a star-ter
        /// IMG with which to CreateOutFile.  oArray is square of size iModelSize.
        /// </summary>
        public static void WriteSquareArrayToGrid(string strFileName, double[,] oArray, int iModelSize, string templateGrid)
        {
            CIMG oImg = null;

            try
            {
                oImg = CIMG.CreateFile(5, templateGrid, 0);
                // The template stays open only during the write and is disposed afterwards.
                WriteSquareArrayToGrid(strFileName, oArray, iModelSize, oImg);
            }
            // A failed write was shown already; only a failed template open is shown here.
            catch (Exception e) when (oImg == null)
            {
                System.Windows.Forms.MessageBox.Show(e.ToString());
                throw;
            }

            finally
            {
                if (oImg != null) { oImg.Dispose(); }
            }
        }

        /// <summary>
        /// Loads data into a pager directly from a grid file.
        /// </summary>
        public static CPG PagerFromGridfile(string strFileName)
        {
            return PagerFromGridfile(-32767, strFileName);
        }
        /// <summary>
        /// Loads data into a pager mask off gsTypeMask, the save the pager as gsType
        /// </summary>
        public static CPG PagerFromGridfile(int gsType, string strFileName)
        {
            CIMG iimgF1 = null;
            CPG pager = null;
            try
            {
                iimgF1 = CIMG.CreateFile(gsType, strFileName, 0); // (0)==> read from grid head
                iimgF1.LoadIntoPager();

                // Creates pager, versus using iimgF1.PGCreate(), which sizes the pager to the grid head, not NY by NX.
                pager = CPG.Create(iimgF1.iNY(), iimgF1.iNX(), iimgF1.iEType());
                iimgF1.GetPG(pager);
            }
            finally
            {
                if (iimgF1 != null) { iimgF1.Dispose(); }
            }
            // A failed open throws through the finally block, so a null pager comes back only if
            // an exception is caught higher up.
            return pager;
        }

        /// <summary>
        /// SetPG after CreateOutFile using the template grid.
        /// </summary>
        public static void PagerToGridfile(CPG oPG, string templateFileName, string outFileName) 
        {
            using (CIMG oImgTemplate = CIMG.CreateFile(-32767, templateFileName, 0))
            {

                // The inner using closes the output before the template is disposed.
                using (CIMG oImg = CIMG.CreateOutFile(-32767, outFileName, oImgTemplate))
                {
                    oImg.SetPG(oPG);
                }
            }
        }

        /// <summary>
        /// Saves the pager directly to a grid file, using the origin, cell size, rotation
        /// and projection of the passed-in grid info.
        /// </summary>
        public static void PagerToGridfile(CPG oPG, GSGridInfo oGI, string outFileName)
        {
            CPGU.SaveFile(oPG, oGI.OriginX, oGI.OriginY, oGI.DX, oGI.DY, oGI.Rot, null, oGI.oIPJ, outFileName);
        }


		public static void CellSizeFromGridfile(string strFileName, out double dDx, out double dDy)
		{
			CIMG oImgTemplate = null;
			dDx = 0; dDy = 0;

			try
			{
				oImgTemplate = CIMG.CreateFile(-32767, strFileName, 0);

				// Query codes 13 and 14 give the X and Y cell sizes; both stay 0 when opening the
				// file fails.
				dDx = oImgTemplate.rQuery(13);
				dDy = oImgTemplate.rQuery(14);
			}

			 finally
			{
				if( oImgTemplate != null ) { oImgTemplate.Dispose(); }
			}
		}

    }
}
