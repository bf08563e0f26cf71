/*
 * Checks TreeViewItem.AddDirectoryAndFileNodes over a temp folder tree built with Make. The tests
 * expect folders before files, a filter on file extensions, arrow visibility per folder, and a
 * one-level listing under the 项目目录 folder. When the folder is missing, nothing is added.
 */
using System;
using System.IO;
using System.Linq;
using Form.Model;
using Xunit;

namespace Form.Tests
{
    public class TreeViewItemTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "tree-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        /// <summary>
        /// A path with an extension is created as an empty file and one without as a folder. Parent
        /// folders are created first, so nested parts work in one call.
        /// </summary>
        private string Make(params string[] parts)
        {
            string path = Path.Combine(_dir, Path.Combine(parts));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (Path.HasExtension(path)) File.WriteAllText(path, "");
            else Directory.CreateDirectory(path);
            return path;
        }

        [Fact]
        public void AddDirectoryAndFileNodes_AddsFoldersThenProjectFiles()
        {
            Make("Sub", "Inner");
            Make("Empty");
            Make("项目目录", "P1");
            Make("项目目录", "P2", "x.edb");
            // Of these seven files, only a.edb, b.edz, c.pptx and d.xlsx are expected, so the
            // upper-case e.XLSX, the pdf and the txt are left out.
            foreach (string f in new[] { "a.edb", "b.edz", "c.pptx", "d.xlsx", "e.XLSX", "f.pdf", "g.txt" }) Make(f);
            var root = new TreeViewItem();

            TreeViewItem.AddDirectoryAndFileNodes(root, _dir);

            var labels = root.ChildItems.Select(c => c.Label).ToList();
            // The folder order isn't pinned, so the first three labels are sorted before
            // comparing.
            Assert.Equal(new[] { "Empty", "Sub", "项目目录" }, labels.Take(3).OrderBy(l => l, StringComparer.Ordinal));
            Assert.Equal(new[] { "a.edb", "b.edz", "c.pptx", "d.xlsx" }, labels.Skip(3).OrderBy(l => l));
            Assert.Equal("edz", root.ChildItems.Single(c => c.Label == "b.edz").Type);
            var sub = root.ChildItems.Single(c => c.Label == "Sub");
            // Sub holds Inner but gets no child nodes; its arrow stays visible, while the empty
            // folder's arrow is hidden.
            Assert.Empty(sub.ChildItems);
            Assert.False(sub.IsArrowHidden);
            Assert.True(root.ChildItems.Single(c => c.Label == "Empty").IsArrowHidden);
            var marker = root.ChildItems.Single(c => c.Label == "项目目录");
            // Only P1 is listed under 项目目录, even though P2 holds x.edb, and the child links back
            // through ParentItem.
            Assert.Equal("P1", Assert.Single(marker.ChildItems).Label);
            Assert.Same(marker, marker.ChildItems[0].ParentItem);
        }

        [Fact]
        public void AddDirectoryAndFileNodes_MissingFolderAddsNothing()
        {
            var root = new TreeViewItem();

            // _dir was never created in this test.
            TreeViewItem.AddDirectoryAndFileNodes(root, _dir);

            Assert.Empty(root.ChildItems);
        }
    }
}
