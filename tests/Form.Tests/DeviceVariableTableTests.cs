/*
 * Tests XmlHelper's store of variable ranges and copy items, kept per device and per key in the
 * file at XmlHelper.FilePath. It checks the labels of the per-device tabs, repeated pastes,
 * updates by NowId, and renumbering after a delete. The constructor deletes that file before each
 * test so no test sees another's rows. The AppData collection runs these tests one after another
 * with the other tests in that collection.
 */
using System.IO;
using System.Linq;
using dorsaRio.Model;
using Form.Model;
using Xunit;

namespace Form.Tests
{
    [Collection("AppData")]
    public class DeviceVariableTableTests
    {
        /// <summary>
        /// Builds a project with one sheet that holds one modular per device name, in the order
        /// given. loadVarTabItems makes its tabs from these devices, so Project("D1", "D2") yields
        /// the tabs D1 then D2.
        /// </summary>
        internal static FormProject Project(params string[] devices)
        {
            var project = new FormProject();
            var sheet = new Sheet().New(null, null, project);
            foreach (string device in devices) sheet.AddModular(new ImportData { ComponentName = device });
            project.Sheets.AddSorted(sheet);
            return project;
        }

        public DeviceVariableTableTests()
        {
            if (File.Exists(XmlHelper.FilePath)) File.Delete(XmlHelper.FilePath);
        }

        [Fact]
        public void EachTableIsLabelledByItsDevice_CopyAndPasteReadTheSameLabel()
        {
            XmlHelper.saveVarRanges(new VarRange { ShebeiBiaoshi = "D1", Er = "E1", Row = 1 });

            var tabs = XmlHelper.loadVarTabItems(Project("D1", "D2"));

            Assert.Equal(new[] { "D1", "D2" }, tabs.Select(t => t.DevTabIdStr));
            Assert.Equal(tabs.Select(t => t.DevTabIdStr), tabs.Select(t => XmlHelper.loadDevVariableTableLabel(t.ShebeiBiaoshi)));
        }

        [Fact]
        public void PasteWithinATableSavesTheSourcesItemsAgainWithoutDoublingThem()
        {
            XmlHelper.saveCopyItems(new[] { new CopyItem { BàiáNè = "h1-A" }, new CopyItem { BàiáNè = "h2-A" } }, "D1", "E1");

            // Reads the stored items and saves each one back under the same device and key, as a
            // paste within the table does. The store must treat them as already present, leaving
            // two items rather than four.
            XmlHelper.loadCopyItemsS("D1", "E1").ForEach(item => XmlHelper.saveCopyItem(item, "D1", "E1"));

            Assert.Equal(new[] { "h1-A", "h2-A" }, XmlHelper.loadCopyItemsS("D1", "E1").Select(x => x.BàiáNè));
        }

        [Fact]
        public void ARowIsFoundByItsId_NotByTheKeyACopySharesWithItsSource()
        {
            XmlHelper.saveVarRanges(new VarRange { ShebeiBiaoshi = "D1", Er = "E1", Row = 1, Name = "S" });
            var copy = new VarRange { ShebeiBiaoshi = "D1", Er = "E1", Row = 2, Name = "S" };
            XmlHelper.saveVarRanges(copy);

            copy.Name = "C";
            XmlHelper.saveVarRanges(copy);

            Assert.Equal(new[] { "S", "C" }, XmlHelper.loadVarTabItems(Project("D1"))[0].VarRanges.Select(r => r.Name));
        }

        [Fact]
        public void DeletingARowNumbersTheRestOfItsTableOneToN()
        {
            var rows = new[] { "A", "B", "C" }.Select((er, i) => new VarRange { ShebeiBiaoshi = "D1", Er = er, Row = i + 1 }).ToList();
            rows.ForEach(XmlHelper.saveVarRanges);

            // Deleting B (row 2) leaves A and C, which must be renumbered 1 and 2 rather than left
            // as 1 and 3.
            XmlHelper.deleteVarRangeById(rows[1].NowId);

            Assert.Equal(new[] { 1, 2 }, XmlHelper.loadVarTabItems(Project("D1"))[0].VarRanges.Select(r => r.Row));
        }
    }
}
