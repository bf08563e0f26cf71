/*
 * Base of the program's main window: it registers itself as the current main window, finds its
 * loading overlay, and keeps the variable manager and reference preview windows while they are
 * open, so that a second request brings the open one to the front.
 */
using System.Windows;

namespace Form
{
    public class MainWindow : Window
    {
        /// <summary>A window shown by the main window.</summary>
        public class PageWindow
        {
            public Window Window { get; set; }
        }

        public static MainWindow Current { get; private set; }

        public static PageWindow Page_VarManager { get; set; }

        public static PageWindow Page_VarPreview { get; set; }

        /// <summary>The window's content, which covers the whole window.</summary>
        public FrameworkElement LoadingMask => Content as FrameworkElement;

        public MainWindow()
        {
            Current = this;
        }
    }
}
