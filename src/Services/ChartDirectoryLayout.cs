/*
 * The chart folder layout: charts live in a folder named "cht" under the chart root. Makes sure
 * the current project's chart folder exists and collapses a chart folder named twice (a root given
 * as the cht folder itself).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Form.Services
{
    public static class ChartDirectoryLayout
    {
        internal const string FolderName = "cht";

        /// <summary>Creates the chart folder under the current directory (the project's folder).</summary>
        public static void EnsureInitialized()
        {
            Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), FolderName));
        }

        /// <summary>
        /// The full path of a chart file, with "cht\cht" collapsed to "cht". Example:
        /// 'D:\Root\cht\cht\P\P.cht' gives 'D:\Root\cht\P\P.cht'.
        /// </summary>
        public static string NormalizeChtDir(string chartPath)
        {
            string full = Path.GetFullPath(chartPath);
            string root = Path.GetPathRoot(full);
            var parts = new List<string>();
            foreach (string part in full.Substring(root.Length).Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
            {
                bool doubled = parts.Count > 0 && IsChtFolder(parts[parts.Count - 1]) && IsChtFolder(part);
                if (!doubled) parts.Add(part);
            }
            return Path.Combine(new[] { root }.Concat(parts).ToArray());
        }

        private static bool IsChtFolder(string name) => string.Equals(name, FolderName, StringComparison.OrdinalIgnoreCase);
    }
}
