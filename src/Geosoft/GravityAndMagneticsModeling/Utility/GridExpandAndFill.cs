using System;
using System.Linq;
using System.Windows.Forms;

/// Core
using GeoEngine.Core.GXNet;

/// Desktop
using Geosoft.Desktop.GXNet;

///Modelling
using Geosoft.GmsCoreGx3d;

namespace Geosoft.GravityAndMagneticsModeling.Utility
{
    /// <summary>
    /// This class is a properties/job description container.  It has pager-based methods for
    /// effecting the expand and fill.  In addition, it includes methods to recover the original
    /// dimensions of the pager by chopping off the borders.
    /// 
    /// For now, this only exposes Expand/Fill methods of CPG, but more could be exposed.  Some 
    /// other functions that fiss with grids (or rather, with pagers) are CPGU.Quadratic, .Drift,
    /// .Slope, .RollOff, and .Condition.
    /// 
    /// It does not include methods to directly enable the call to CPGU.Expand().  Users
    /// of this class should examine the passed-in pager AFTER calling Expand to optionally enable
    /// the following calls to CPGU.Fill().
    /// </summary>
    public class GridExpandAndFill
    {

        /// <summary>
        /// If this boolean is set, ExpandPager() will create (and no fill after that).
        /// Allows programs more flexibility that using expand as written.
        /// </summary>
        public bool preExpanded { get; set; }

        /// <summary>
        /// Percent of expansion passed to CPGU.Expand; the default is 50.
        /// </summary>
        public double dPercentExpansion { get; set; }
        public int iShape { get; set; }
        /// <summary>
        /// iNXo and iNYo hold the size before expansion and are set by the Expand methods; Shrink
        /// depends on them.
        /// </summary>
        public int iNXo { get; set; }
        public int iNYo { get; set; }
        public int iNXe { get; set; }
        public int iNYe { get; set; }
        public int iRollOffMethod { get; set; }
        public double dRollBase { get; set; }
        public int iRollDist { get; set; }
        public int iMxf { get; set; }
        public int iMxp { get; set; }
        public double dAmpLmt { get; set; }
        public double dEdgeLmt { get; set; }
        public int iEdgeWidth { get; set; }
        public int iNPass { get; set; }
        public string strRefFil { get; set; }
        //=======================================
        public GridExpandAndFill()
        {
            // Initializers
            preExpanded = false;
            dPercentExpansion = 50.0;
            iShape = 0;
            iNXe = 0;
            iNYe = 0;
            // The defaults below are what FillPager passes to CPGU.Fill unless
            // LoadFromParameterGroup replaces them.
            iRollOffMethod = 2;
            dRollBase = -1e32;
            iRollDist = 0;
            iMxf = -1;
            iMxp = 0;
            dAmpLmt = -1.0;
            dEdgeLmt = -1.0;
            iEdgeWidth = -1;
            iNPass = 0;
            strRefFil = "";
        }

        /// <summary>
        /// For debug purposes.  Caption is usuall the calling function and event.
        /// </summary>
        /// <param name="Caption"></param>
        public void ShowInMessageBox(string Caption)
        {
            MessageBox.Show(
                     "Expansion Pct: " + dPercentExpansion.ToString() + Environment.NewLine +
                     "Shape:         " + iShape.ToString() + " (0-rect,1-sq)" + Environment.NewLine +
                     "RollOffMethod: " + iRollOffMethod.ToString() + Environment.NewLine +
                     "RollBase:      " + dRollBase.ToString() + Environment.NewLine +
                     "RollDist:      " + iRollDist.ToString() + Environment.NewLine +
                     "Mxf:           " + iMxf.ToString() + Environment.NewLine +
                     "Mxp:           " + iMxp.ToString() + Environment.NewLine +
                     "AmpLmt:        " + dAmpLmt.ToString() + Environment.NewLine +
                     "EdgeWidth:     " + iEdgeWidth.ToString() + Environment.NewLine +
                     "NPass:         " + iNPass.ToString() + Environment.NewLine +
                     "Ref File:      " + strRefFil, Caption);
        }

        /// <summary>
        /// Records the NX and NY of the original pager in member variables iNXo and iNYo.
        /// </summary>
        /// <param name="oPG"></param>
        private void RecordOriginalDimensions(CPG oPG)
        {
            // Columns give X and rows give Y.
            iNXo = oPG.iNCols();
            iNYo = oPG.iNRows();
        }

        /// <summary>
        /// Saves original dimensions record. Calls CPGU.Expand() using this instance as the job description and
        ///  the indicated pagers.  Then returns the expanded pager.
        /// </summary>
        public CPG ExpandPager(CPG originalPG)
        {
            RecordOriginalDimensions(originalPG);

            CPG expandedPG = null;

            // When the grid is already expanded it is copied at its own size and no expansion is
            // done.
            if (preExpanded)
            {
                expandedPG = CPG.Create(iNYo, iNXo, originalPG.iEType());
                expandedPG.Copy(originalPG);
            }
            else
            {
               // The 1 by 1 size is only a placeholder; CPGU.Expand sets the final size based on
               // the percentage and shape.
               expandedPG = CPG.Create(1, 1, originalPG.iEType());
               CPGU.Expand(originalPG, expandedPG, dPercentExpansion, iShape, 0, 0);
            }
            return expandedPG;
        }

        /// <summary>
        /// Expands the pager in place to the smallest square that holds it.
        /// </summary>
        /// <param name="oPG"></param>
        public void ExpandPagerMinimalSquare(CPG oPG)
        {
            // Records the size first, so Shrink can restore it even when the method returns early.
            RecordOriginalDimensions(oPG);

            // Cases with nothing to do...
            if (this.iNXo == this.iNYo) { return; }
            if (this.preExpanded) { return; }

            CPG oPGcpy = null;
            try
            {
                // Make the minimal square selector.
                int iSquareSide = (iNXo > iNYo) ? iNXo : iNYo;

                // Make a copy.
                oPGcpy = CPG.Create(iNYo, iNXo, oPG.iEType());
                // The copy keeps the original data as the source, because oPG is about to be
                // reallocated and dummied.
                oPGcpy.Copy(oPG);

                // Resize the original.  The copy is our duplicate to expand from, to avoid fitting to the expanded borders
                oPG.ReAllocate(iSquareSide, iSquareSide);
                // Every cell is set to dummy, so the area outside the original data stays dummy
                // until filled.
                oPG.Dummy();

                //oPGcpy is now the background, oPG is resized to the square, same data dimensions as oPGcpy.
                // Actually expand from oPGcpy INTO oPG.  The size oPG now is needed to request the expansion.
                CPGU.Expand(oPGcpy, oPG, 0.0, 1, iSquareSide, iSquareSide);
            }
            finally
            {
                if( oPGcpy != null ) { oPGcpy.Dispose(); }
            }
        }

        /// <summary>
        /// Calls CPGU.Fill using this instance as the Fill job description and the passed-in pager..
        /// Original pager dims are kept as a record of this instance.
        /// </summary>
        public void FillPager(CPG oPG)
        {
            // Grids that were already expanded are neither filled nor shrunk, which matches
            // ExpandPager skipping its expand.
            if (preExpanded) { return; }

            CPGU.Fill(oPG, iRollOffMethod, dRollBase, iRollDist, iMxf, iMxp, dAmpLmt, dEdgeLmt, iEdgeWidth, iNPass, strRefFil);
        }

        /// <summary>
        /// Chops off the border region (to original dims) of the passed-in pager.  Resizes the pager to the 
        /// original size, containing only the original picture.
        /// NOTE.  The resizing is a destructive action.
        /// </summary>
        /// <param name="oPG"></param>
        public void Shrink(CPG oPG)
        {
            if (preExpanded) { return; }

            // Shuffle the expanded greated pager to the left and top
            // (0,0) and (iNxo, iNYo) in its NW corner to match the originals NW corner
            int iNX = oPG.iNCols();
            int iNY = oPG.iNRows();
            // Centres the original area inside the expanded grid; for example, 150 wide with an
            // original of 100 gives an offset of 25. Odd leftovers round down.
            int iOffsetX = (iNX - this.iNXo) / 2;
            int iOffsetY = (iNY - this.iNYo) / 2;
            // Copies the centred block to (0,0) inside the same pager before the reallocate, so
            // the reallocate keeps it.
            oPG.CopySubset(oPG, 0, 0, iOffsetY, iOffsetX, this.iNYo, this.iNXo);

            // Reallocate so the pager size matches originals and fits the picture copied to its NW corner. 
            // This is a destructive action.
            oPG.ReAllocate(iNYo, iNXo);
        }

        /// <summary>
        /// Bypasses the expand percent and takes parameters of new X and new Y pager dimensions to expand to.
        /// </summary>
        /// <param name="originalPG"></param>
        /// <param name="dimX"></param>
        /// <param name="dimY"></param>
        /// <returns></returns>
        public CPG ExpandPagerExplicit(CPG originalPG, int dimX, int dimY)
        {
            RecordOriginalDimensions(originalPG);

            CPG expandedPG = CPG.Create(1, 1, originalPG.iEType());
            // Passes both the percent and the explicit dimensions to CPGU.Expand.
            CPGU.Expand(originalPG, expandedPG, dPercentExpansion, iShape, dimX, dimY);
   
            return expandedPG;
        }

        /// <summary>
        /// Expand to square by making an already-square copy first.
        /// </summary>
        public CPG ExpandPagerToPagerMinimalSquare(CPG oPG)
        {
            int iNX = oPG.iNCols();
            int iNY = oPG.iNRows();
            CPG oPGmin = null;
            RecordOriginalDimensions(oPG);

            // An already square grid is only copied, so the caller always receives a new pager to
            // own and dispose.
            if (iNX == iNY)
            {
                // Create is called with rows first, and the arguments here are given as NX, NY;
                // that order only works because the two are equal.
                oPGmin = CPG.Create(iNX, iNY, oPG.iEType());
                oPGmin.Copy(oPG);
            }
            else
            {
                int iMinReqSquare = (iNX > iNY) ? iNX : iNY;
                oPGmin = CPG.Create(iMinReqSquare, iMinReqSquare, oPG.iEType());
                CPGU.Expand(oPG, oPGmin, 0.0, 1, iMinReqSquare, iMinReqSquare);
            }
            return oPGmin;
        }

        /// <summary>
        /// Shrinks a pager to the dimensions of another, keeping its centre.
        /// </summary>
        public void ShrinkToMatch(CPG pagerToMatch, CPG pagerToShrink)
        {

            // Shuffle the expanded greated pager to the left and top
            // (0,0) and (iNxo, iNYo) in its NW corner to match the originals NW corner
            int iNX = pagerToMatch.iNCols();
            int iNY = pagerToMatch.iNRows();
            int iNXshrink = pagerToShrink.iNCols();
            int iNYshrink = pagerToShrink.iNRows();
            // pagerToShrink has to be at least as large as pagerToMatch in both directions, or the
            // offsets go negative.
            int iOffsetX = (iNXshrink - iNX) / 2;
            int iOffsetY = (iNYshrink - iNY) / 2;
            pagerToShrink.CopySubset(pagerToShrink, 0, 0, iOffsetY, iOffsetX, iNY, iNX);

            // Reallocate so the pager size matches originals and fits the picture copied to its NW corner. 
            // This is a destructive action.
            pagerToShrink.ReAllocate(iNY, iNX);
        }

#region Loading-EXP-FIFL-from-the-log
        /// <summary>
        /// Calls LoadFromParameterGroup with the default group, "GMSEXPFILL".
        /// </summary>
        public void LoadFromDefaultParameterGroup()
        {
            // Uses the default parameter group name for expand and fill settings.
            this.LoadFromParameterGroup("GMSEXPFILL");
        }

        /// <summary>
        /// Loads the expand and fill job description from the named parameter group.
        /// </summary>
        /// <param name="GroupName"></param>
        public void LoadFromParameterGroup(string GroupName)
        {
            // Get the GSYS job description for expand-fill from the log workbook sheet if it exists...
            if (CSYS.iExistString("NGA_3MODEL", "NAME") == 0) { throw new System.ApplicationException("GM-SYS 3D model not open."); }

            // Each setting is only read when it exists, otherwise the current value stays; MXF and
            // EDGEWIDTH are never loaded.
            if (CSYS.iExistReal(GroupName, "EXPANSION_PCT") == 1)
            {
                this.dPercentExpansion = CSYS.rGetReal(GroupName, "EXPANSION_PCT");
            }
            if (CSYS.iExistInt(GroupName, "EXPANSION_SHAPE") == 1)
            {
                this.iShape = CSYS.iGetInt(GroupName, "EXPANSION_SHAPE");
            }
            if (CSYS.iExistInt(GroupName, "ROLLOFFMETHOD") == 1)
            {
                this.iRollOffMethod = CSYS.iGetInt(GroupName, "ROLLOFFMETHOD");
            }
            if (CSYS.iExistReal(GroupName, "ROLLBASE") == 1)
            {
                this.dRollBase = CSYS.rGetReal(GroupName, "ROLLBASE");
            }
            if (CSYS.iExistInt(GroupName, "ROLLDIST") == 1)
            {
                this.iRollDist = CSYS.iGetInt(GroupName, "ROLLDIST");
            }
            if (CSYS.iExistInt(GroupName, "MXP") == 1)
            {
                this.iMxp = CSYS.iGetInt(GroupName, "MXP");
            }
            if (CSYS.iExistReal(GroupName, "AMPLMT") == 1)
            {
                this.dAmpLmt = CSYS.rGetReal(GroupName, "AMPLMT");
            }
            if (CSYS.iExistReal(GroupName, "EDGELMT") == 1)
            {
                this.dEdgeLmt = CSYS.rGetReal(GroupName, "EDGELMT");
            }
            // EDGEWIDTH is from the template
            if (CSYS.iExistInt(GroupName, "NPASS") == 1)
            {
                this.iNPass = CSYS.iGetInt(GroupName, "NPASS");
            }
            // Starts from the current value, so when REFFIL is missing strRefFil stays the same.
            string strDummy = this.strRefFil;
            if (CSYS.iExistString(GroupName, "REFFIL") == 1)
            {
                CSYS.GtString(GroupName, "REFFIL", ref strDummy);
                this.strRefFil = strDummy;
            }

        }
#endregion



#region Dumping-EXP-FIFL-To-The-Log

        /// <summary>
        /// Writes the expand and fill job description to the named parameter group.
        /// </summary>
        /// <param name="GroupName"></param>
        public void DumpToParameterGroup(string GroupName)
        {
            // Call CSYS to write out GSYS data base entries
            CSYS.SetReal(GroupName, "EXPANSION_PCT", this.dPercentExpansion);
            // Writes every field, including MXF and EDGEWIDTH even though loading skips them, so a
            // save and load round trip does not restore those two.
            CSYS.SetInt(GroupName, "EXPANSION_SHAPE", this.iShape);
            CSYS.SetInt(GroupName, "ROLLOFFMETHOD", this.iRollOffMethod);
            CSYS.SetReal(GroupName, "ROLLBASE", this.dRollBase);
            CSYS.SetInt(GroupName, "ROLLDIST", this.iRollDist);
            CSYS.SetInt(GroupName, "MXF", this.iMxf);
            CSYS.SetInt(GroupName, "MXP", this.iMxp);
            CSYS.SetReal(GroupName, "AMPLMT", this.dAmpLmt);
            CSYS.SetReal(GroupName, "EDGELMT", this.dEdgeLmt);
            CSYS.SetInt(GroupName, "EDGEWIDTH", this.iEdgeWidth);
            CSYS.SetInt(GroupName, "NPASS", this.iNPass);
            CSYS.SetString(GroupName, "REFFIL", this.strRefFil);
        }
#endregion


    }
}
