/*
 * The program's door to the EPLAN host: the EPLAN project that is open, opening and closing it by
 * file, and where a project's chart root is inferred from the chart paths its sheets are bound to.
 */
using Eplan.EplApi.DataModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Form.EPLAN
{
    public static class EPLAN
    {
        /// <summary>The EPLAN project opened or created last; null when none is open.</summary>
        public static Project Project { get; set; }

        /// <summary>
        /// Opens the EPLAN project of a file: the file itself when it is an .elk project, otherwise
        /// the first .elk project in its folder. Nothing is opened when there is none.
        /// </summary>
        public static void OpenFileName(string path)
        {
            string elk = string.Equals(Path.GetExtension(path), ".elk", StringComparison.OrdinalIgnoreCase) ? path
                : Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(path)), "*.elk").FirstOrDefault();
            if (elk == null) return;
            Project = new ProjectManager().OpenProject(elk);
        }

        /// <summary>Closes the open EPLAN project, if any.</summary>
        public static void CloseFileName()
        {
            Project?.Close();
            Project = null;
        }

        public static class PathTriangulation
        {
            /// <summary>
            /// The chart root most of the sheets' source chart paths point at (the folder holding
            /// their "cht" folder); without such paths the project's root, then the
            /// configuration's. Example: 'D:\Root\cht\Frames\A.cht' points at 'D:\Root'.
            /// </summary>
            public static string ChtRootForLoad(IEnumerable<Form.Model.Sheet> sheets, string projectChtRoot, string configChtRoot)
            {
                string inferred = (sheets ?? Enumerable.Empty<Form.Model.Sheet>())
                    .Select(s => RootOf(s?.SourceChtPath)).Where(r => r != null)
                    .GroupBy(r => r, StringComparer.OrdinalIgnoreCase)
                    .OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault();
                return inferred ?? (!string.IsNullOrWhiteSpace(projectChtRoot) ? projectChtRoot : configChtRoot);
            }

            private static string RootOf(string chartPath)
            {
                if (string.IsNullOrWhiteSpace(chartPath) || !Path.IsPathRooted(chartPath)) return null;
                for (string dir = Path.GetDirectoryName(chartPath); dir != null; dir = Path.GetDirectoryName(dir))
                {
                    if (string.Equals(Path.GetFileName(dir), "cht", StringComparison.OrdinalIgnoreCase))
                        return Path.GetDirectoryName(dir);
                }
                return null;
            }
        }
    }
}
