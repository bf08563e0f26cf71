/*
 * The project page: the copy tree of the nodes it was opened with, the project tree of the pages
 * assigned, and the sheets it lists (GridView), refreshed by update.
 */
using System.Collections;
using System.Linq;
using Form.Model;
using Form.Page.MainMenu;
using Stylet;

namespace Form.Page.Project
{
    public class ProjectViewModel : Screen
    {
        /// <summary>A list of tree nodes, read as its children or its items.</summary>
        public class Tree : BindableCollection<TreeViewItem>
        {
            public BindableCollection<TreeViewItem> Children => this;

            public BindableCollection<TreeViewItem> Items => this;
        }

        public MainMenuViewModel Main { get; }

        public FormProject FormProject { get; set; }

        public Tree CopyTree { get; } = new Tree();

        public Tree ProjectTree { get; } = new Tree();

        public IEnumerable GridView { get; private set; }

        public ProjectViewModel(MainMenuViewModel main, BindableCollection<TreeViewItem> nodes)
        {
            Main = main;
            CopyTree.AddRange(nodes.SelectMany(n => n.Items).SelectMany(n => n.Items));
            // The tree's sheet list is this CopyTree from now on, so sheets added to or deleted from
            // the project show here, and the listed sheets follow them.
            foreach (TreeViewItem node in nodes.SelectMany(n => n.Items)) node.Items = CopyTree;
            CopyTree.CollectionChanged += (s, e) => update(FormProject, null);
        }

        // The page's own commands act through the main view model; batch edit builds a new view
        // model (GetSheet), which then goes behind this page.
        public void MenuClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Main.MenuClick(sender, e);
            Main.Bind(Main.UserControl.View.ContentHost.Child);
        }

        public void DeleteSheet() => Main.DeleteSheet();

        /// <summary>Lists the sheets of converted, when a selection was converted, else of project.</summary>
        public void update(FormProject project, FormProject converted)
        {
            FormProject = project;
            GridView = (converted ?? project)?.Sheets?.ToList();
            NotifyOfPropertyChange(nameof(GridView));
        }
    }
}
