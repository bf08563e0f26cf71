/*
 * The command tabs above the page host. A tab whose Tag names a page is enabled only while that
 * page is the main window's current one; RefreshEnabledByPage applies this after a page change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Form.Page.MainMenu;

namespace Form.Page.CommandTab
{
    public class CommandTabControl : TabControl
    {
        private static readonly List<WeakReference<CommandTabControl>> Instances = new List<WeakReference<CommandTabControl>>();

        public CommandTabControl()
        {
            Instances.Add(new WeakReference<CommandTabControl>(this));
        }

        public ItemCollection TabItems => Items;

        public static void RefreshEnabledByPage()
        {
            foreach (WeakReference<CommandTabControl> reference in Instances)
            {
                if (!reference.TryGetTarget(out CommandTabControl control)) continue;
                string page = (control.DataContext as MainMenuViewModel)?.Tab;
                foreach (TabItem tab in control.Items.OfType<TabItem>())
                {
                    tab.IsEnabled = !(tab.Tag is string tag) || tag == page;
                }
            }
        }
    }
}
