/*
 * Walks over trees of TreeViewItem nodes, each node with its children in Items: EachNode runs an
 * action on every node, and GetCheckedItems lists the checked ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Form.Model
{
    public static class TreeViewItemExtensions
    {
        /// <summary>
        /// Runs the action on every node, parents before their children.
        /// </summary>
        public static void EachNode(this IEnumerable<TreeViewItem> nodes, Action<TreeViewItem> action)
        {
            foreach (TreeViewItem node in nodes.ToList())
            {
                action(node);
                if (node.Items != null) node.Items.EachNode(action);
            }
        }

        /// <summary>
        /// Runs the action on every node of a sidebar group (its nodes have no children).
        /// </summary>
        public static void EachNode(this IEnumerable<dorsaRio.Model.NodeModel> nodes, Action<dorsaRio.Model.NodeModel> action)
        {
            foreach (dorsaRio.Model.NodeModel node in nodes.ToList()) action(node);
        }

        /// <summary>
        /// The checked nodes at every depth, in tree order.
        /// </summary>
        public static List<TreeViewItem> GetCheckedItems(this IEnumerable<TreeViewItem> nodes)
        {
            var result = new List<TreeViewItem>();
            nodes.EachNode(n => { if (n.IsChecked) result.Add(n); });
            return result;
        }
    }
}
