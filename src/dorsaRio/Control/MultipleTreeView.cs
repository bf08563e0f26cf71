/*
 * Tree of structure nodes with check boxes, several of which can be checked at once. Every tree
 * made is remembered, so that closing a project can reset them all (SetControls): each one drops
 * the nodes it shows. SetCheckedForAllChildren sets the check mark of a set of nodes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using dorsaRio.Model;

namespace dorsaRio.Control
{
    public class MultipleTreeView : TreeView
    {
        private static readonly List<WeakReference<MultipleTreeView>> Controls = new List<WeakReference<MultipleTreeView>>();

        public MultipleTreeView()
        {
            Controls.Add(new WeakReference<MultipleTreeView>(this));
        }

        public static void SetCheckedForAllChildren(IEnumerable<NodeModel> nodes, bool isChecked)
        {
            foreach (NodeModel node in nodes)
            {
                node.IsChecked = isChecked;
            }
        }

        public static void SetControls()
        {
            Controls.RemoveAll(x => !x.TryGetTarget(out _));
            foreach (var reference in Controls)
            {
                if (!reference.TryGetTarget(out MultipleTreeView tree)) continue;
                tree.ItemsSource = null;
            }
        }
    }
}
