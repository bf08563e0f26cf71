/*
 * Conflict dialog that lists reconcile items in an auto-column grid and offers an editable
 * description prefix. Confirm sets DialogResult to true; cancel and the title-bar ✕ set it to
 * false. DiffDescPrefix reads the text box, falling back to "【外部】" only when the box is null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Form.Page.ReconcileVariables
{
    /// <summary>
    /// 变量冲突协调窗口。
    /// 修改项上方会出现一行可编辑的"差异描述前缀"输入框,默认值为【外部】。
    /// </summary>
    public partial class ReconcileVariablesView : Window
    {
        /// <summary>用户在窗口顶部输入的差异描述前缀(默认 "【外部】")</summary>
        public string DiffDescPrefix => PrefixBox?.Text ?? "【外部】";

        public ReconcileVariablesView(IList<ReconcileItem> items)
        {
            InitializeComponent();
            Grid_Items.ItemsSource = items;
            this.Owner = System.Windows.Application.Current.MainWindow;
        }

        private void Confirm(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is only valid for a window opened with ShowDialog, and doing so
            // ends the dialog.
            DialogResult = true;
            Owner?.Activate();
            Close();
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Close(object sender, MouseButtonEventArgs e)
        {
            // Handles MouseLeftButtonUp on the title-bar ✕ and treats it the same as cancel.
            DialogResult = false;
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
    }
}
