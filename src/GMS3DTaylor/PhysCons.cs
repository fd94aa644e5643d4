namespace GMS3DTaylor
{
	/// <summary>
	/// Physical constants.
	/// </summary>
	public class PhysCons
	{
		public PhysCons()
		{
		}
		/// <summary>
		/// Stored as a mutable static field, so any caller can change it for the whole process.
		/// </summary>
		public static double G = 0.00667428;
	}
}
