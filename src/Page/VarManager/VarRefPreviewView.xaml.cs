/*
 * Borderless window for the reference preview. It is owned by the application's main window,
 * reactivates the owner when it closes, and moves when the title bar is dragged with the left
 * button.
 */
using System.Windows;

namespace Form.Page.VarManager
{
    /// <summary>变量引用预览</summary>
    public partial class VarRefPreviewView : Window
    {
        public VarRefPreviewView()
        {
            InitializeComponent();
            this.Owner = System.Windows.Application.Current.MainWindow;
            this.Closed += (s, e) => { Owner?.Activate(); };
        }
        private void TitleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                this.DragMove();
        }
    }
}
