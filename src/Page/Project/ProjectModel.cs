/*
 * The project tree of the main window. CopyModels holds one root for the open project, under it
 * the node "图纸" and one node per sheet, each with a node per modular placed on it. Items holds
 * the entries copied to the right-hand side.
 */
using System.Linq;
using Form.Model;
using Stylet;

namespace Form.Page.Project
{
    public class ProjectModel
    {
        public const string SheetsNode = "图纸";

        public BindableCollection<TreeViewItem> CopyModels { get; } = new BindableCollection<TreeViewItem>();

        public BindableCollection<TreeViewItem> Items { get; } = new BindableCollection<TreeViewItem>();

        public BindableCollection<TreeViewItem> GetCheckedItems() => new BindableCollection<TreeViewItem>(CopyModels.GetCheckedItems());

        /// <summary>Builds the tree of project anew; no project leaves it empty.</summary>
        public void Load(FormProject project)
        {
            CopyModels.Clear();
            if (project == null) return;
            var sheets = new TreeViewItem { MenuName = SheetsNode, ParentMenuName = SheetsNode };
            CopyModels.Add(new TreeViewItem { MenuName = project.Name, ParentMenuName = project.Name, Items = { sheets } });
            foreach (Sheet sheet in project.Sheets ?? Enumerable.Empty<Sheet>()) AddChild(sheet);
        }

        /// <summary>Adds the sheet's node, or renews it when the sheet's number is already there.</summary>
        public void AddChild(Sheet sheet)
        {
            TreeViewItem sheets = CopyModels.FirstOrDefault()?.Items.FirstOrDefault(x => x.MenuName == SheetsNode);
            if (sheets == null) return;
            TreeViewItem node = sheets.Items.FirstOrDefault(x => x.Sheet?.No == sheet.No);
            if (node == null)
            {
                node = new TreeViewItem { ParentMenuName = SheetsNode, ParentItem = sheets };
                sheets.Items.Add(node);
            }
            node.Sheet = sheet;
            node.MenuName = sheet.SheetName;
            node.Items.Clear();
            foreach (var attribute in sheet.Columns.SelectMany(c => c.Modulars).Select(m => m.ToModularAttribute()))
            {
                node.Items.Add(new TreeViewItem { MenuName = attribute.ComponentName, ParentMenuName = sheet.SheetName, ParentItem = node });
            }
        }
    }
}
