/*
 * Borderless window for the variable manager. It is owned by the application's main window and
 * reactivates that window on close, and a left-button press on the title bar drags it.
 */
using System.Windows;
using System.Windows.Input;

namespace Form.Page.VarManager
{
    public partial class VarManagerView : Window
    {
        public VarManagerView()
        {
            InitializeComponent();
            this.Owner = System.Windows.Application.Current.MainWindow;
            this.Closed += (s, e) => { Owner?.Activate(); };
        }
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
    }
}
