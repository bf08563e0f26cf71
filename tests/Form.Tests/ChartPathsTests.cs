/*
 * Checks where a project's .cht chart file goes. ChartPaths builds a folder layout, nested in a
 * folder named after the project under root/cht, and a folderless layout, placed straight in
 * root/cht. PathTriangulation picks the root for a load from the sheets' source paths, or else
 * from the roots it is given.
 */
using System;
using System.IO;
using Form.Model;
using Form.Services;
using Xunit;

namespace Form.Tests
{
    public class ChartPathsTests
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "Root");
        /// <summary>
        /// The project name Line.2 holds a dot, and every expected chart name keeps Line.2 whole,
        /// so only the .ckt extension is swapped for .cht.
        /// </summary>
        private static readonly string Project = Path.Combine(Path.GetTempPath(), "Work", "Line.2.ckt");

        [Fact]
        public void FolderAndFolderlessLayouts_UnderTheRootOrTheProjectFolder()
        {
            Assert.Equal(Path.Combine(Root, "cht", "Line.2", "Line.2.cht"), ChartPaths.GetPath(ChartPaths.ToFolder(Project, Root)));
            Assert.Equal(Path.Combine(Root, "cht", "Line.2.cht"), ChartPaths.GetPath(ChartPaths.ToFolderless(Project, Root)));
            // Without a root the project's folder is the root.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "Work", "cht", "Line.2.cht"), ChartPaths.GetPath(ChartPaths.ToFolderless(Project, "")));
            // A root given as the cht folder itself is not doubled.
            Assert.Equal(Path.Combine(Root, "cht", "Line.2.cht"), ChartPaths.GetPath(ChartPaths.ToFolderless(Project, Path.Combine(Root, "cht"))));
        }

        [Fact]
        public void CanonPathTakesTheProjectRootBeforeTheConfigRoot()
        {
            string other = Path.Combine(Path.GetTempPath(), "Other");
            // As the expected paths show, 0 gives the folder layout and 1 the folderless one. A
            // blank project root (" ") falls back to the other root, and an empty project path
            // gives null.
            Assert.Equal(Path.Combine(Root, "cht", "Line.2", "Line.2.cht"), ChartPaths.CanonPath(0, Project, Root, other));
            Assert.Equal(Path.Combine(other, "cht", "Line.2.cht"), ChartPaths.CanonPath(1, Project, " ", other));
            Assert.Null(ChartPaths.CanonPath(0, "", Root, other));
        }

        [Fact]
        public void ChtRootForLoadFollowsMostSheets_ElseTheRootsGiven()
        {
            string a = Path.Combine(Root, "cht", "Frames", "A.cht");
            string b = Path.Combine(Path.GetTempPath(), "B", "cht", "B.cht");
            var sheets = new[] { new Sheet { SourceChtPath = b }, new Sheet { SourceChtPath = a }, new Sheet { SourceChtPath = a }, new Sheet { SourceChtPath = "rel\\cht\\x.cht" } };

            // Two sheets point under Root/cht and one under B/cht, so Root is expected; the
            // relative path does not change that.
            Assert.Equal(Root, EPLAN.EPLAN.PathTriangulation.ChtRootForLoad(sheets, "P", "C"));
            // With no sheet source path the project root "P" wins; with no sheets and an empty
            // project root, the config root "C" is used.
            Assert.Equal("P", EPLAN.EPLAN.PathTriangulation.ChtRootForLoad(new[] { new Sheet() }, "P", "C"));
            Assert.Equal("C", EPLAN.EPLAN.PathTriangulation.ChtRootForLoad(null, "", "C"));
        }
    }
}
