using GeoEngine.Core.GXNet;

namespace Geosoft.GravityAndMagneticsModeling.Utility
{
  public class VoxelUtilities
  {      
    /// <summary>
    /// Takes a voxel projection and returns its angles of rotation in Real Coordinates.
    /// </summary>
    /// <param name="voxelProjection">Voxel projection CIPJ</param>
    /// <param name="pitch">X-Z Plane Angle</param>
    /// <param name="yaw">X-Y Plane Angle</param>
    /// <param name="azimuth">Z-Y Plane Angle</param>
    private static void GetVoxelRotation(CIPJ voxelProjection, out double pitch, out double yaw, out double azimuth)
    {
      // Every output starts as -1.0e32, the undefined map value, in case Get3DView leaves it
      // unset.
      double MAPUNDEFINED = -1.0e32;
      double pitchNS = MAPUNDEFINED, yawEW = MAPUNDEFINED, azimuthUp = MAPUNDEFINED;
      double xscl = MAPUNDEFINED, yscl = MAPUNDEFINED, zscl = MAPUNDEFINED;
      double x1 = MAPUNDEFINED, y1 = MAPUNDEFINED, z1 = MAPUNDEFINED;

      // Get3DView returns the angles in the order pitch, yaw, azimuth, which is the order used
      // here.
      voxelProjection.Get3DView(ref x1, ref y1, ref z1, ref pitchNS, ref yawEW, ref azimuthUp, ref xscl, ref yscl, ref zscl);
      azimuth = azimuthUp;
      pitch = pitchNS;
      yaw = yawEW;
    }

    /// <summary>
    /// Takes a voxel projection and returns it's azimuth in real coordinates.
    /// </summary>
    /// <param name="voxelProjection">Voxel projection CIPJ</param>
    /// <returns>adjusted azimuth</returns>
    public static double GetVoxelAzimuth(CIPJ voxelProjection)
    {
      double azimuth, pitch, yaw;
      VoxelUtilities.GetVoxelRotation(voxelProjection, out pitch, out yaw, out azimuth);
      return azimuth;
    }


    /// <summary>
    ///  
    /// 
    /// Take the voxelProjection origin and convert it from image coordinates to real coordinates if needed.
    ///  
    /// if the given IPJ is rotated and the provided origin is in image coordinates this method will convert the 
    /// input values to real coordinates. 
    /// 
    /// The given values for x y and z will be treated as image co-ordinates, so if they are not in image coordinates this will not work as expected.
    ///  
    /// The input values will not be converted if the IPJs orientation is not rotated or the system created a 
    /// default origin for CVOX:Create or CVOX:CreateEXT. This can be tested with .GetSimpleLocations and the method takes this data as an assumption.
    /// 
    /// </summary>
    public static void ComputeOriginInRealCoOrdinates(CIPJ voxelProjection, ref double oX, ref double oY, ref double oZ)
    {
      //If we have an orientation but our x, y and z values are not set, we need to compute the x, y and z origins
      if (voxelProjection.iGetOrientation() == 4 && oX == 0.0 && oY == 0.0 && oZ == 0.0)
      {
        // this takes a view and converts the origin to xyz coordinates
        using (CIPJ map_ipj = CIPJ.Create())
        {
          // get an image ipj and clear the orientation
          voxelProjection.Copy(map_ipj);
          // Without the orientation, map_ipj is the unrotated frame, so the CPJ maps from the
          // voxel's frame into it.
          map_ipj.ClearOrientation();

          using (CPJ cpj = CPJ.CreateIPJ(voxelProjection, map_ipj))
          {
            // Converts the coordinates in place through the ref parameters.
            cpj.ConvertXYZ(ref oX, ref oY, ref oZ);
          }
        }
      }
    }
  }
}
