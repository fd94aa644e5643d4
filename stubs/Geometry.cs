// Stand-in for the Spatial.Geometry library (points and prisms), which cannot be had here.
using System;

namespace Spatial.Geometry
{
    public interface IPoint
    {
        double X { get; set; }
        double Y { get; set; }

        /// <summary>
        /// The point turned counter-clockwise by that many degrees about 0,0.
        /// </summary>
        IPoint RotateIn2d(double degrees);
    }

    public class Point3D : IPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public IPoint RotateIn2d(double degrees)
        {
            double angle = degrees * Math.PI / 180.0;
            return new Point3D { X = X * Math.Cos(angle) - Y * Math.Sin(angle), Y = X * Math.Sin(angle) + Y * Math.Cos(angle), Z = Z };
        }
    }

    /// <summary>
    /// A right rectangular prism between two corners.
    /// </summary>
    public class Prism
    {
        public Prism()
        {
            TopLeft = new Point3D();
            BottomRight = new Point3D();
        }

        public Point3D TopLeft { get; private set; }
        public Point3D BottomRight { get; private set; }
    }
}
