/*
 * Where a project's chart (.cht) file lives. Under a chart root R the folder layout keeps it at
 * R\cht\<project>\<project>.cht and the folderless layout at R\cht\<project>.cht; without a root
 * the project's own folder is the root. Canonical paths are cached until Invalidate. A project's
 * own chart is the folder-layout file, made when missing.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Form.Model;

namespace Form.Services
{
    public static class ChartPaths
    {
        private static readonly ConcurrentDictionary<string, string> Canon =
            new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The chart file for a project or layout path: the same path with the .cht extension.</summary>
        public static string GetPath(string path) =>
            string.IsNullOrWhiteSpace(path) ? null : Path.ChangeExtension(path, ".cht");

        /// <summary>The project file placed in the folder layout: R\cht\&lt;project&gt;\&lt;project file&gt;.</summary>
        public static string ToFolder(string projectPath, string chtRoot) =>
            ChartDirectoryLayout.NormalizeChtDir(Path.Combine(ChtFolder(projectPath, chtRoot),
                Path.GetFileNameWithoutExtension(projectPath), Path.GetFileName(projectPath)));

        /// <summary>The project file placed in the folderless layout: R\cht\&lt;project file&gt;.</summary>
        public static string ToFolderless(string projectPath, string chtRoot) =>
            ChartDirectoryLayout.NormalizeChtDir(Path.Combine(ChtFolder(projectPath, chtRoot), Path.GetFileName(projectPath)));

        /// <summary>
        /// The chart file of a project under the first root given (project's, then
        /// configuration's): layout 0 is the folder layout, any other value the folderless one.
        /// Example: 'D:\Work\P.ckt' under 'D:\Root' gives 'D:\Root\cht\P\P.cht'.
        /// </summary>
        public static string CanonPath(int layout, string projectPath, string projectChtRoot, string configChtRoot)
        {
            if (string.IsNullOrWhiteSpace(projectPath)) return null;
            string root = !string.IsNullOrWhiteSpace(projectChtRoot) ? projectChtRoot : configChtRoot;
            // Relative paths resolve against the current directory, hence the cache and Invalidate.
            return Canon.GetOrAdd(layout + "|" + projectPath + "|" + root, _ =>
                GetPath(layout == 0 ? ToFolder(projectPath, root) : ToFolderless(projectPath, root)));
        }

        /// <summary>
        /// A project's chart file, where its save syncs it: the folder layout under the root its
        /// sheets' charts point at, else the project's root, else the configuration's. A missing
        /// file is created as a copy of copyFrom when that exists (the chart of the project's
        /// previous file), else empty; a root that cannot be written leaves it missing.
        /// </summary>
        public static string ForProject(FormProject project, string configChtRoot, string copyFrom = null)
        {
            string path = CanonPath(0, project?.Path,
                Form.EPLAN.EPLAN.PathTriangulation.ChtRootForLoad(project?.Sheets, project?.ChtRootPath, configChtRoot), configChtRoot);
            if (path != null && !File.Exists(path))
                try
                {
                    if (File.Exists(copyFrom)) { Directory.CreateDirectory(Path.GetDirectoryName(path)); File.Copy(copyFrom, path); }
                    else Chart.New(true, path);
                }
                catch { }
            return path;
        }

        /// <summary>Forgets the resolved paths, after the current directory or a root changed.</summary>
        public static void Invalidate() => Canon.Clear();

        private static string ChtFolder(string projectPath, string chtRoot) =>
            Path.Combine(string.IsNullOrWhiteSpace(chtRoot) ? Path.GetDirectoryName(Path.GetFullPath(projectPath)) : chtRoot,
                ChartDirectoryLayout.FolderName);
    }
}
