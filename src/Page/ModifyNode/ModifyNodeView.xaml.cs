/*
 * Lets the user edit a node number and name, prefilled from the constructor. Both trimmed values
 * go back through the callback only when Confrim finds neither box blank.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json;
using HandyControl.Controls;

namespace Form.Page.ModifyNode
{
    /// <summary>
    /// ModifyNodeView.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyNodeView : System.Windows.Window
    {

        private Action<string, string> Callback;

        public ModifyNodeView(string nodeNo, string nodeName, Action<string, string> callback)
        {

            InitializeComponent();

            Callback = callback;

            TxtNo.Text = nodeNo;
            TxtName.Text = nodeName;
        }

        private void Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Keyboard.ClearFocus();
                if (this.WindowState == WindowState.Maximized) return;
                this.DragMove();
            }
            catch
            {
                // A failed drag is skipped.
            }
        }

        private void Confrim(object sender, RoutedEventArgs e)
        {
            // A blank box stops the confirm and takes focus, with the number box checked first.
            // The callback and close therefore happen only with both boxes filled.
            if (string.IsNullOrWhiteSpace(TxtNo.Text.Trim()))
            {
                Message.PushAsync("节点号不能为空");
                TxtNo.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(TxtName.Text.Trim()))
            {
                Message.PushAsync("节点名称不能为空");
                TxtName.Focus();
                return;
            }

            Callback?.Invoke(TxtNo.Text.Trim(),TxtName.Text.Trim());

            this.Close();
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            // Closing here never calls the callback, so the caller keeps its old values.
            this.Close();
        }
    }
}
