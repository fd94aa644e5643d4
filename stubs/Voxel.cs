// Stand-in for the host modelling program's GXNet voxel (CVOX) and metadata (CMETA) classes,
// which cannot be had here. A voxel file is in the plain text format of GridFile.cs, with the
// header names nx, ny, nz, x0, y0, z0 (origin), xsizes, ysizes, zsizes (the cell sizes along each
// axis, one per cell) and view, then the values slice by slice (z), nx values per row.
using System;
using System.Collections.Generic;
using System.Linq;
using GeoEngine.Core.GXNet;

namespace Geosoft.Desktop.GXNet
{
    public class CVOX : IDisposable
    {
        private double x0, y0, z0;
        private double[] xSizes, ySizes, zSizes;
        private readonly CIPJ ipj = CIPJ.Create();
        private CPG pg;

        public static CVOX Create(string file)
        {
            CVOX vox = new CVOX();
            Dictionary<string, double[]> header = GridTextFile.Read(file, h => vox.pg = CPG.Create3D(
                (int)GridTextFile.Value(h, "nz", 0), (int)GridTextFile.Value(h, "ny", 0), (int)GridTextFile.Value(h, "nx", 0), 5));
            vox.x0 = GridTextFile.Value(header, "x0", 0);
            vox.y0 = GridTextFile.Value(header, "y0", 0);
            vox.z0 = GridTextFile.Value(header, "z0", 0);
            vox.xSizes = header["xsizes"];
            vox.ySizes = header["ysizes"];
            vox.zSizes = header["zsizes"];
            double[] view;
            if (header.TryGetValue("view", out view)) vox.ipj.view = view;
            return vox;
        }

        /// <summary>
        /// A cell size that varies along its axis reads -1.0e32.
        /// </summary>
        public void GetSimpleLocation(ref double x0, ref double y0, ref double z0, ref double dx, ref double dy, ref double dz)
        {
            x0 = this.x0; y0 = this.y0; z0 = this.z0;
            dx = SimpleSize(xSizes); dy = SimpleSize(ySizes); dz = SimpleSize(zSizes);
        }

        private static double SimpleSize(double[] sizes)
        {
            return sizes.All(size => size == sizes[0]) ? sizes[0] : CPG.DUMMY;
        }

        public void GetLocation(ref double x0, ref double y0, ref double z0, CVV xSizes, CVV ySizes, CVV zSizes)
        {
            x0 = this.x0; y0 = this.y0; z0 = this.z0;
            for (int i = 0; i < this.xSizes.Length; i++) xSizes.SetReal(i, this.xSizes[i]);
            for (int i = 0; i < this.ySizes.Length; i++) ySizes.SetReal(i, this.ySizes[i]);
            for (int i = 0; i < this.zSizes.Length; i++) zSizes.SetReal(i, this.zSizes[i]);
        }

        public void GetIPJ(CIPJ dest) { ipj.Copy(dest); }

        /// <summary>
        /// A new pager of the values: slices = z, rows = y, columns = x.
        /// </summary>
        public CPG CreatePG()
        {
            CPG copy = CPG.Create3D(1, 1, 1, 5);
            copy.Copy(pg);
            return copy;
        }

        public static CVOX GeneratePG(string file, CPG pg, double x0, double y0, double z0, double dx, double dy, double dz, CIPJ ipj, CMETA meta)
        {
            return Generate(file, pg, x0, y0, z0, Enumerable.Repeat(dx, pg.iNCols()).ToArray(),
                            Enumerable.Repeat(dy, pg.iNRows()).ToArray(), Enumerable.Repeat(dz, pg.iNSlices()).ToArray(), ipj);
        }

        public static CVOX GeneratePGVV(string file, CPG pg, double x0, double y0, double z0, CVV xSizes, CVV ySizes, CVV zSizes, CIPJ ipj, CMETA meta)
        {
            return Generate(file, pg, x0, y0, z0, Sizes(xSizes), Sizes(ySizes), Sizes(zSizes), ipj);
        }

        private static double[] Sizes(CVV vv)
        {
            return Enumerable.Range(0, vv.iLength()).Select(vv.rGetReal).ToArray();
        }

        private static CVOX Generate(string file, CPG pg, double x0, double y0, double z0, double[] xSizes, double[] ySizes, double[] zSizes, CIPJ ipj)
        {
            var header = new Dictionary<string, double[]>
            {
                { "nx", new double[] { pg.iNCols() } }, { "ny", new double[] { pg.iNRows() } }, { "nz", new double[] { pg.iNSlices() } },
                { "x0", new[] { x0 } }, { "y0", new[] { y0 } }, { "z0", new[] { z0 } },
                { "xsizes", xSizes }, { "ysizes", ySizes }, { "zsizes", zSizes },
            };
            if (ipj.view != null) header.Add("view", ipj.view);
            GridTextFile.Write(file, header, pg);
            return Create(file);
        }

        /// <summary>
        /// The real origin, then the real directions of the x, y and z axes (unit vectors turned
        /// through the 3D view when there is one).
        /// </summary>
        public void GetRealLocation(ref double x0, ref double y0, ref double z0, ref double xx, ref double xy, ref double xz,
                                    ref double yx, ref double yy, ref double yz, ref double zx, ref double zy, ref double zz)
        {
            x0 = this.x0; y0 = this.y0; z0 = this.z0;
            ipj.ToReal(ref x0, ref y0, ref z0);
            xx = 1; xy = 0; xz = 0;
            ipj.Turn(ref xx, ref xy, ref xz);
            yx = 0; yy = 1; yz = 0;
            ipj.Turn(ref yx, ref yy, ref yz);
            zx = 0; zy = 0; zz = 1;
            ipj.Turn(ref zx, ref zy, ref zz);
        }

        public void Dispose() { }
    }

    /// <summary>
    /// An empty metadata holder.
    /// </summary>
    public class CMETA : IDisposable
    {
        public static CMETA Create() { return new CMETA(); }

        public void Dispose() { }
    }
}
