// Stand-in for the host modelling program's GXNet settings and progress class (CSYS), which cannot
// be had here: the host's parameter store as groups of named values in memory, set by whoever
// plays the host (a test, the README's example, a caller). A name counts as set in its group
// whatever type it was set with, unless it was set to an empty string. The session is batch.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Geosoft.Desktop.GXNet
{
    public static class CSYS
    {
        private static readonly Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private static string Get(string group, string name)
        {
            string value;
            return parameters.TryGetValue(group + "." + name, out value) ? value : "";
        }

        private static void Set(string group, string name, string value) { parameters[group + "." + name] = value; }

        public static int iExistString(string group, string name) { return Get(group, name) == "" ? 0 : 1; }
        public static int iExistInt(string group, string name) { return iExistString(group, name); }
        public static int iExistReal(string group, string name) { return iExistString(group, name); }

        /// <summary>
        /// Dummy (-1.0e32) when the name is not set or not a number.
        /// </summary>
        public static double rGetReal(string group, string name)
        {
            double value;
            return double.TryParse(Get(group, name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : -1.0e32;
        }

        /// <summary>
        /// The value rounded to a whole number; int.MinValue when it is not set or not a number.
        /// </summary>
        public static int iGetInt(string group, string name)
        {
            double value = rGetReal(group, name);
            return value == -1.0e32 ? int.MinValue : (int)Math.Round(value);
        }

        public static void GtString(string group, string name, ref string text) { text = Get(group, name); }

        public static void SetReal(string group, string name, double value) { Set(group, name, value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetInt(string group, string name, int value) { Set(group, name, value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetString(string group, string name, string value) { Set(group, name, value); }

        public static int iInteractive() { return 0; }

        public static void SetInfoLine(string text) { Console.WriteLine(text); }

        public static void ProgUpdateL(int done, int total) { Console.WriteLine("{0}% done", 100 * done / Math.Max(total, 1)); }
    }
}
