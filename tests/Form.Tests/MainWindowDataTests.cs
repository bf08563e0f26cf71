/*
 * Tests two sources of main-window data. XmlHelper stores variable ranges per device, orders them
 * by Row, updates them in place by NowId, keeps copy items apart and deletes ranges by id.
 * ProjectModel builds a tree of the project's sheets and their modulars, rebuilds a sheet's node
 * on AddChild and reports checked nodes.
 */
using System.IO;
using System.Linq;
using dorsaRio.Model;
using Form.Model;
using Form.Page.Project;
using Xunit;

namespace Form.Tests
{
    [Collection("AppData")]
    public class XmlHelperTests
    {
        [Fact]
        public void RangesAreStoredPerDeviceUpdatedByIdAndDeleted()
        {
            if (File.Exists(XmlHelper.FilePath)) File.Delete(XmlHelper.FilePath);
            var a = new VarRange { ShebeiBiaoshi = "D1", Er = "E1", Row = 2, Name = "A", No = "1" };
            var b = new VarRange { ShebeiBiaoshi = "D1", Er = "E2", Row = 1, Name = "B", No = "2" };
            XmlHelper.saveVarRanges(a);
            XmlHelper.saveVarRanges(b);
            a.Name = "A2";
            XmlHelper.saveVarRanges(a);
            XmlHelper.saveCopyItem(new CopyItem { BeiZhu = "x" }, "D1", "E1");

            VarTabItem tab = Assert.Single(XmlHelper.loadVarTabItems(DeviceVariableTableTests.Project("D1")));
            // B has Row 1 and A has Row 2, so B comes first. Saving A again under a new name
            // updates its row instead of adding a third.
            Assert.Equal(new[] { "B", "A2" }, tab.VarRanges.Select(r => r.Name));
            Assert.Equal("x", Assert.Single(XmlHelper.loadCopyItemsS("D1", "E1")).BeiZhu);

            XmlHelper.deleteVarRangeById(b.NowId);
            Assert.Equal("A2", Assert.Single(XmlHelper.loadVarTabItems(DeviceVariableTableTests.Project("D1"))[0].VarRanges).Name);
        }
    }

    public class ProjectModelTests
    {
        [Fact]
        public void TreeHoldsSheetsAndTheirModulars_AddChildRenewsASheet()
        {
            var project = new FormProject { Name = "P" };
            var sheet = new Sheet().New(null, null, project);
            sheet.AddModular(new ImportData { ComponentName = "A1-1" });
            project.Sheets.AddSorted(sheet);
            var model = new ProjectModel();

            model.Load(project);
            sheet.AddModular(new ImportData { ComponentName = "B1-1" });
            model.AddChild(sheet);

            // The single root holds one node for the sheets, whose only child is the sheet.
            // AddChild must replace that node rather than add a second, and its children now
            // include B1-1.
            TreeViewItem sheets = model.CopyModels.Single().Items.Single();
            TreeViewItem node = Assert.Single(sheets.Items);
            Assert.Equal(new[] { "A1-1", "B1-1" }, node.Items.Select(x => x.MenuName));
            node.IsChecked = true;
            Assert.Same(node, Assert.Single(model.GetCheckedItems()));
        }
    }
}
