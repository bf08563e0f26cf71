/*
 * The page area of the main window: the page view shown in its content host, the view model of
 * that page (SView) and the main view model that owns it (Parent).
 */
using System.Windows;

namespace Form.Page.MainMenu
{
    public class PageHost
    {
        public MainMenuView View { get; set; }

        public object Parent { get; set; }

        public object SView { get; set; }

        public MainMenuViewModel.PagePart Get(string name) => (Parent as MainMenuViewModel)?.Get(name);

        public T Cast<T>() where T : class => View as T;

        public void UpdateLayout() => View?.UpdateLayout();

        public void Show(FrameworkElement page) => View.ContentHost.Child = page;
    }
}
