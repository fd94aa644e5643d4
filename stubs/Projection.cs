// Stand-in for the host modelling program's GXNet projection (CIPJ) and projection conversion
// (CPJ) classes, which cannot be had here. Only the optional 3D view is kept: an origin, three
// angles in degrees (turns about the x, then the y, then the z axis, counter-clockwise looking
// down each axis; the third is the azimuth) and three scales.
using System;

namespace GeoEngine.Core.GXNet
{
    public class CIPJ : IDisposable
    {
        /// <summary>
        /// x, y, z, three angles, three scales; null when there is no 3D view.
        /// </summary>
        internal double[] view;

        public static CIPJ Create() { return new CIPJ(); }

        /// <summary>
        /// Leaves the arguments as they are when there is no 3D view.
        /// </summary>
        public void Get3DView(ref double x, ref double y, ref double z, ref double angle1, ref double angle2, ref double angle3,
                              ref double xScale, ref double yScale, ref double zScale)
        {
            if (view == null) return;
            x = view[0]; y = view[1]; z = view[2];
            angle1 = view[3]; angle2 = view[4]; angle3 = view[5];
            xScale = view[6]; yScale = view[7]; zScale = view[8];
        }

        public void Set3DView(double x, double y, double z, double angle1, double angle2, double angle3,
                              double xScale, double yScale, double zScale)
        {
            view = new[] { x, y, z, angle1, angle2, angle3, xScale, yScale, zScale };
        }

        /// <summary>
        /// 4 when there is a 3D view, else 0.
        /// </summary>
        public int iGetOrientation() { return view == null ? 0 : 4; }

        public void Copy(CIPJ dest) { dest.view = view == null ? null : (double[])view.Clone(); }

        public void ClearOrientation() { view = null; }

        /// <summary>
        /// Turns a direction through the view's angles.
        /// </summary>
        internal void Turn(ref double x, ref double y, ref double z)
        {
            if (view == null) return;
            Rotate(ref y, ref z, view[3]);
            Rotate(ref z, ref x, view[4]);
            Rotate(ref x, ref y, view[5]);
        }

        /// <summary>
        /// A point in the view's frame to real coordinates: scaled, turned, moved by the origin.
        /// </summary>
        internal void ToReal(ref double x, ref double y, ref double z)
        {
            if (view == null) return;
            x *= view[6]; y *= view[7]; z *= view[8];
            Turn(ref x, ref y, ref z);
            x += view[0]; y += view[1]; z += view[2];
        }

        internal void FromReal(ref double x, ref double y, ref double z)
        {
            if (view == null) return;
            x -= view[0]; y -= view[1]; z -= view[2];
            Rotate(ref x, ref y, -view[5]);
            Rotate(ref z, ref x, -view[4]);
            Rotate(ref y, ref z, -view[3]);
            x /= view[6]; y /= view[7]; z /= view[8];
        }

        private static void Rotate(ref double a, ref double b, double degrees)
        {
            double angle = degrees * Math.PI / 180.0;
            double turnedA = a * Math.Cos(angle) - b * Math.Sin(angle);
            b = a * Math.Sin(angle) + b * Math.Cos(angle);
            a = turnedA;
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Converts points from one projection's frame to another's, through their 3D views.
    /// </summary>
    public class CPJ : IDisposable
    {
        private CIPJ from, to;

        public static CPJ CreateIPJ(CIPJ from, CIPJ to) { return new CPJ { from = from, to = to }; }

        public void ConvertXYZ(ref double x, ref double y, ref double z)
        {
            from.ToReal(ref x, ref y, ref z);
            to.FromReal(ref x, ref y, ref z);
        }

        public void Dispose() { }
    }
}
