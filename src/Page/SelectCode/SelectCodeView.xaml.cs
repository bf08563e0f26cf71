/*
 * Borderless window that lets the user pick a node from a structure-code tree, passes that node's
 * Code to the caller through a callback, then closes. The title text comes from the constructor;
 * Cancel and the close mark close without calling back. GetSelectNode follows a path of nodes down
 * from a root, matching names level by level.
 */
using Form.Config;
using Form.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Form.Page.SelectCode
{
    /// <summary>
    /// SelectCodeView.xaml 的交互逻辑
    /// </summary>
    public partial class SelectCodeView : Window
    {
        private ProjectStructure Structure { get; set; }

        /// <summary>
        /// Called once, with the selected node's Code, and only when Confrim finds a
        /// ProjectStructure selected.
        /// </summary>
        private Action<string> Callback;

        public SelectCodeView(string name, Action<string> callback)
        {
            InitializeComponent();
            this.TxtTitle.Text = name;

            this.Callback = callback;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try { this.DragMove(); } catch { }
        }


        private void Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Confrim(object sender, RoutedEventArgs e)
        {
            // If nothing is selected, or the selected item is not a ProjectStructure, the click
            // does nothing and the window stays open.
            if (this.TreCode.SelectedItem is ProjectStructure selected)
            {
                this.Callback(selected.No);
                this.Close();
            }
        }


        /// <summary>
        /// Consumes items from the front. For the path A,B,C it finds child A of structure, removes
        /// A, and recurses with B,C; it then finds B under A and finally returns the child named C
        /// under B, or null, also when A or B has no match. When every name matches, the caller's
        /// list is left holding only its last element.
        /// </summary>
        public ProjectStructure GetSelectNode(ProjectStructure structure, List<ProjectStructure> items)
        {
            if (items.Count <= 1)
            {
                return structure.Items.FirstOrDefault(x => x.Name == items[0].Name);
            }
            else
            {
                string name = items[0].Name;
                var node = structure.Items.FirstOrDefault(x => x.Name == name);
                items.RemoveAt(0);
                return node == null ? null : this.GetSelectNode(node, items);
            }
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
