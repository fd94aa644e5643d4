namespace GMS3DTaylor
{
	/// <summary>
	/// Measures how steep a topography grid is from elevation differences between nodes that sit iA
	/// cells apart along rows and columns.
	/// </summary>
	public class TerrainSteepness
	{
		private double[,] Topo;
		private int nRows;
		private int nCols;
		private double dMaxSteepness;
		private int iA { get; set; }
		private double dA { get; set; }
		//
		public int Rows {
			get { return nRows; }
		}
		public int Cols {
			get { return nCols; }
		}
		public double MaxSteepness {
			get { return dMaxSteepness; }
		}

		//
		public TerrainSteepness(ref double[,] TopoIn, int iAIn, double dAIn)
		{
			// Keeps a reference to the caller's array without copying it, so later edits by the
			// caller show up in the next computation.
			this.Topo = TopoIn;
			this.iA = iAIn;
			this.dA = dAIn;
			this.nRows = this.Topo.GetLength(0);
			this.nCols = this.Topo.GetLength(1);
		}

		//==================
		// External entry ports

		// Return the max pairwise steepness in the array, and also attach the value as a property.
		// This version updates the stencil size (and cell size?) members before computing.
		public double ComputeSteepness(int iAIn, double dAIn)
		{
			this.iA = iAIn;
			this.dA = dAIn;
			return this.ComputeSteepness();
		}

		// Return the max pairwise steepness in the array, and also attach the value as a property.
		// This version assumes the iA and dA are already set.
		public double ComputeSteepness()
		{
			// Resets the maximum to zero, so an empty grid or a flat one reports zero.
			this.dMaxSteepness = 0;
			double dMaxFromNode;

			for(int idxR = 0; idxR < nRows; ++idxR) {
				for(int idxC = 0; idxC < nCols; ++idxC) {
					dMaxFromNode = this.MaxPairwiseSlopeForNode(idxC, idxR);
					// Keeps a running maximum over every node in the grid.
					dMaxSteepness = dMaxFromNode > this.MaxSteepness ? dMaxFromNode : this.MaxSteepness;
				}
			}

			return dMaxSteepness;
		}

		//==================
		// Internal workers

		// This computes the slope between each pair of points orthogonal and offset from this one (iRow, iCol)
		// It sums the squared elevation differences of each orthogonal pair to estimate the steepness.
		private double MaxPairwiseSlopeForNode(int iCol, int iRow)
		{
			double dS1 = this.RowSlopeBehind(iCol, iRow);
			double dS2 = this.ColSlopeAhead (iCol, iRow);
			double dS3 = this.RowSlopeAhead (iCol, iRow);
			double dS4 = this.ColSlopeBehind(iCol, iRow);

			// Squares each difference, so its sign does not matter and pairs combine as squared
			// magnitudes.
			dS1 *= dS1;
			dS2 *= dS2;
			dS3 *= dS3;
			dS4 *= dS4;

			// The pairwise steepnesses.  These are also the triangle slopenesses.
			double dSP1 = dS3 + dS2;
			// Each sum joins one row difference with one column difference at right angles, giving
			// four neighbouring quadrants around the node.
			double dSP2 = dS2 + dS1;
			double dSP3 = dS1 + dS4;
			double dSP4 = dS4 + dS3;

			// Starting at zero is fine because a sum of squares is never negative.
			double dMax = 0;
			dMax = dSP1 > dMax ? dSP1 : dMax;
			dMax = dSP2 > dMax ? dSP2 : dMax;
			dMax = dSP3 > dMax ? dSP3 : dMax;
			dMax = dSP4 > dMax ? dSP4 : dMax;

			return dMax;
		}

		// Offset nodes beyond the edge of the grid give a zero slope.
		private double RowSlopeBehind(int iCol, int iRow)
		{
			// The difference is a raw elevation change and is not divided by dA, so it is not
			// scaled by distance.
			double dSlope = (iCol < this.iA) ? 0.0 : Topo[iRow, iCol] - Topo[iRow, (iCol - this.iA)];
			return dSlope;
		}
		private double RowSlopeAhead(int iCol, int iRow)
		{
			// Ahead and behind both take Topo at this node minus its neighbour, which only affects
			// the sign and disappears once squared.
			double dSlope = (iCol >= (nCols - this.iA)) ? 0.0 : Topo[iRow, iCol] - Topo[iRow, (iCol + this.iA)];
			return dSlope;
		}
		private double ColSlopeBehind(int iCol, int iRow)
		{
			double dSlope = (iRow < this.iA) ? 0.0 : Topo[iRow, iCol] - Topo[(iRow - this.iA), iCol];
			return dSlope;
		}
		private double ColSlopeAhead(int iCol, int iRow)
		{
			double dSlope = (iRow >= (nRows - this.iA)) ? 0.0 : Topo[iRow, iCol] - Topo[(iRow + this.iA), iCol];
			return dSlope;
		}
	}
}
