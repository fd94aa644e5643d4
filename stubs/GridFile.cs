// Stand-in for the host modelling program's GXNet grid file (CIMG) and the plain text format that
// this stand-in keeps grids and voxels in, since the host's own file formats cannot be had here.
//
// A file is a header of "name values..." lines, then the word "data", then the values, one line
// per row (a voxel: slice by slice), "*" for a dummy. Grid header names: nx, ny, kx (1: the file's
// vectors are rows, -1: columns), dx, dy (cell sizes), x0, y0 (origin), rot (degrees), and view
// (the projection's 3D view: x y z, three angles in degrees, three scales) when there is one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GeoEngine.Core.GXNet
{
    internal static class GridTextFile
    {
        /// <summary>
        /// Reads the header into named lists of numbers and the values into the pager, whose size
        /// the caller sets from the header.
        /// </summary>
        internal static Dictionary<string, double[]> Read(string file, Func<Dictionary<string, double[]>, CPG> makePager)
        {
            Dictionary<string, double[]> header = new Dictionary<string, double[]>(StringComparer.OrdinalIgnoreCase);
            string[] lines = File.ReadAllLines(file);
            int line = 0;
            for (; line < lines.Length && lines[line].Trim() != "data"; line++)
            {
                string[] words = lines[line].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0) header[words[0]] = words.Skip(1).Select(Parse).ToArray();
            }
            CPG pg = makePager(header);
            double[] values = lines.Skip(line + 1).SelectMany(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Select(Parse).ToArray();
            if (values.Length != pg.data.Length)
                throw new InvalidDataException(file + ": " + pg.data.Length + " values expected, " + values.Length + " found");
            values.CopyTo(pg.data, 0);
            return header;
        }

        internal static void Write(string file, IEnumerable<KeyValuePair<string, double[]>> header, CPG pg)
        {
            using (StreamWriter writer = new StreamWriter(file))
            {
                foreach (KeyValuePair<string, double[]> entry in header)
                    writer.WriteLine(entry.Key + " " + string.Join(" ", entry.Value.Select(Format)));
                writer.WriteLine("data");
                for (int row = 0; row < pg.data.Length / pg.iNCols(); row++)
                    writer.WriteLine(string.Join(" ", new ArraySegment<double>(pg.data, row * pg.iNCols(), pg.iNCols()).Select(Format)));
            }
        }

        internal static double Value(Dictionary<string, double[]> header, string name, double otherwise)
        {
            double[] values;
            return header.TryGetValue(name, out values) ? values[0] : otherwise;
        }

        private static double Parse(string text)
        {
            return text == "*" ? CPG.DUMMY : double.Parse(text, CultureInfo.InvariantCulture);
        }

        private static string Format(double value)
        {
            return value == CPG.DUMMY ? "*" : value.ToString("R", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A grid file. Rows are along X (nx columns, ny rows); a file opened for writing is written on
    /// Dispose.
    /// </summary>
    public class CIMG : IDisposable
    {
        private string file;
        private bool toWrite;
        private int type = 5, kx = 1;
        private double dx = 1, dy = 1, x0, y0, rot;
        private readonly CIPJ ipj = CIPJ.Create();
        private CPG pg;

        /// <summary>
        /// Opens an existing grid file; type -32767 keeps the file's own type (double).
        /// </summary>
        public static CIMG CreateFile(int type, string file, int mode)
        {
            CIMG img = new CIMG { file = file };
            Dictionary<string, double[]> header = GridTextFile.Read(file, h =>
                img.pg = CPG.Create((int)GridTextFile.Value(h, "ny", 0), (int)GridTextFile.Value(h, "nx", 0), 5));
            img.kx = (int)GridTextFile.Value(header, "kx", 1);
            img.dx = GridTextFile.Value(header, "dx", 1);
            img.dy = GridTextFile.Value(header, "dy", 1);
            img.x0 = GridTextFile.Value(header, "x0", 0);
            img.y0 = GridTextFile.Value(header, "y0", 0);
            img.rot = GridTextFile.Value(header, "rot", 0);
            double[] view;
            if (header.TryGetValue("view", out view)) img.ipj.view = view;
            return img;
        }

        public static CIMG CreateNewFile(int type, int kx, int nx, int ny, string file)
        {
            return new CIMG { file = file, toWrite = true, type = type, kx = kx, pg = CPG.Create(ny, nx, 5) };
        }

        /// <summary>
        /// A new file with the template's size, kx, geometry and projection.
        /// </summary>
        public static CIMG CreateOutFile(int type, string file, CIMG template)
        {
            CIMG img = CreateNewFile(type, template.kx, template.iNX(), template.iNY(), file);
            img.SetInfo(template.dx, template.dy, template.x0, template.y0, template.rot);
            img.SetIPJ(template.ipj);
            return img;
        }

        public int iNX() { return pg.iNCols(); }
        public int iNY() { return pg.iNRows(); }
        public int iEType() { return type == -32767 ? 5 : type; }
        public int iQueryKX() { return kx; }

        /// <summary>
        /// 13: the x cell size, 14: the y cell size.
        /// </summary>
        public double rQuery(int query)
        {
            return query == 13 ? dx : query == 14 ? dy : CPG.DUMMY;
        }

        public void GetInfo(ref double dx, ref double dy, ref double x0, ref double y0, ref double rot)
        {
            dx = this.dx; dy = this.dy; x0 = this.x0; y0 = this.y0; rot = this.rot;
        }

        public void SetInfo(double dx, double dy, double x0, double y0, double rot)
        {
            this.dx = dx; this.dy = dy; this.x0 = x0; this.y0 = y0; this.rot = rot;
        }

        public void GetIPJ(CIPJ dest) { ipj.Copy(dest); }
        public void SetIPJ(CIPJ src) { src.Copy(ipj); }

        /// <summary>
        /// Reads vector v (a row when kx is 1, a column when kx is -1) from element first; n = 0: all.
        /// </summary>
        public void ReadV(int v, int first, int n, CVV vv)
        {
            if (kx != -1) { pg.ReadRow(v, first, n, vv); return; }
            if (n == 0) n = iNY() - first;
            vv.SetLength(n);
            for (int i = 0; i < n; i++) vv.SetReal(i, pg[0, first + i, v]);
        }

        public void WriteV(int v, int first, int n, CVV vv)
        {
            if (kx == -1) pg.WriteCol(v, first, n, vv);
            else pg.WriteRow(v, first, n, vv);
        }

        /// <summary>
        /// The stand-in holds the whole grid in memory from the start.
        /// </summary>
        public void LoadIntoPager() { }

        public void GetPG(CPG dest) { dest.Copy(pg); }

        /// <summary>
        /// The grid takes the pager's size and values.
        /// </summary>
        public void SetPG(CPG src) { pg.Copy(src); }

        public void Dispose()
        {
            if (!toWrite) return;
            toWrite = false;
            var header = new Dictionary<string, double[]>
            {
                { "nx", new double[] { iNX() } }, { "ny", new double[] { iNY() } }, { "kx", new double[] { kx } },
                { "dx", new[] { dx } }, { "dy", new[] { dy } }, { "x0", new[] { x0 } }, { "y0", new[] { y0 } }, { "rot", new[] { rot } },
            };
            if (ipj.view != null) header.Add("view", ipj.view);
            GridTextFile.Write(file, header, pg);
        }
    }
}
