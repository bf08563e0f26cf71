/*
 * An entry of the project page's side menu: a Grid that can be checked by a click. Every entry
 * on screen is listed in ListGP. SetCheckedForAllChildren sets the check mark of the entries nested
 * inside each entry of a list, so a click that toggles one entry can clear the sub-entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Form.Page.Project
{
    public class GridProject : Grid
    {
        public static List<GridProject> ListGP = new List<GridProject>();

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(GridProject));

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public GridProject()
        {
            Loaded += (s, e) => { if (!ListGP.Contains(this)) ListGP.Add(this); };
            Unloaded += (s, e) => ListGP.Remove(this);
        }

        public static void SetCheckedForAllChildren(ref List<GridProject> list, bool isChecked)
        {
            foreach (GridProject entry in list)
            {
                foreach (GridProject child in entry.Children.OfType<GridProject>())
                {
                    child.IsChecked = isChecked;
                }
            }
        }
    }
}
