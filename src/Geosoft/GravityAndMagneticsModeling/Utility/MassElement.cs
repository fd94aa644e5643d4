/*
 * Pairs a Z value with a Rho value; the constructor sets both, and either can be changed later
 * through its public setter.
 */
namespace Geosoft.GravityAndMagneticsModeling.Utility
{
  public class MassElement
  {
    public double Z { get; set; }
    public double Rho { get; set; }

    public MassElement(double z, double rho)
    {
      this.Z = z; 
      this.Rho= rho; 
    }
  }

}
