/*
 * Side menu whose buttons switch the page shown in the main window. A click highlights the pressed
 * button and builds a view by name from the button's Tag. The main view model shows that view in
 * the page host with the page's own view model, as the side menu does, and the menu stays. It then
 * selects the view model tab whose Catalog equals the button text. A visual-tree helper locates
 * the Border that holds this menu; another finds an element's next sibling Border.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Form.Page.MainMenu;

namespace Form.Page.Menu
{
    /// <summary>
    /// MenuView.xaml 的交互逻辑
    /// </summary>
    public partial class MenuView : UserControl
    {
        public MenuView()
        {
            InitializeComponent();
        }


        public void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button targetButton = sender as Button;

                // Tag "Abc" resolves to Form.Page.Abc.AbcView in the executing assembly. A missing
                // type throws, and a type that is not a UserControl leaves view null; either way
                // the catch ends the process.
                var pageName = targetButton.Tag.ToString();

                // Every child of StkAllBtk is cast to Button, so the panel may hold nothing else.
                foreach (Button menuBtn in StkAllBtk.Children)
                {
                    menuBtn.Background = Brushes.White;
                }
                targetButton.Background = Brushes.LightBlue;

                // mainPage is the nearest Border above this menu; it carries the main view model.
                var mainPage = FindFirstParentBorder<Border>(this);
                AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
                var view = Activator.CreateInstance(assemblyName.Name, $"Form.Page.{pageName}.{pageName}View").Unwrap() as UserControl;

                var mainViewModel = mainPage.DataContext as MainMenuViewModel;
                mainViewModel.Bind(view);
                var catalog = targetButton.Content.ToString().Trim();
                // If no tab has that Catalog, SelectedVarTabItem is set to null.
                var tabItem = mainViewModel.VarTabItems.FirstOrDefault(x => x.Catalog == catalog);
                mainViewModel.SelectedVarTabItem = tabItem;

            }
            catch
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }

        }


        /// <summary>
        /// Walks up the visual tree and returns the closest ancestor of type T, never child itself,
        /// or null once the root is passed.
        /// </summary>
        public static T FindFirstParentBorder<T>(DependencyObject child) where T : DependencyObject
        {
            // 获取父元素
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            // 如果没有父元素
            if (parentObject == null) return null;

            // 如果父元素是Border类型
            if (parentObject is T)
            {
                return (T)parentObject;
            }

            // 继续在父元素的树上寻找
            return FindFirstParentBorder<T>(parentObject);
        }

        /// <summary>
        /// Returns the first T after element among its parent's visual children, wrapping to the
        /// first T in the list when none follows. For children Border A, Grid, Border B with
        /// element A, the result is B. With element B nothing follows, so A comes back; if element
        /// is the only T, element itself is returned.
        /// </summary>
        public static T GetNextSibling<T>(DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(element);

            if (parent == null)
            {
                return null;
            }

            DependencyObject firstSibling = null;
            int found = 0;
            int nextIndex = 0;

            int children = VisualTreeHelper.GetChildrenCount(parent);
            Debug.Assert(0 <= children, "The visual tree has unexpected reported that is has negative number of children.");

            for (int i = 0; i < children; ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is T)
                {
                    if (firstSibling == null)
                    {
                        firstSibling = child;
                    }

                    if (found == 1)
                    {
                        return (T)child;
                    }
                }

                if (child == element)
                {
                    found = 1;
                    nextIndex = i + 1;
                }
            }

            return firstSibling as T;
        }
    }
}
