/*
 * Dialog that asks for a node number and name and returns both through the callback.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Form.Page.AddNode;

public partial class AddNodeView : Window
{
    private Action<string, string> Callback;

    public AddNodeView(Action<string, string> callback)
    {
        InitializeComponent();
        Callback = callback;
    }

    private void Close(object sender, MouseButtonEventArgs e)
    {
        Close();
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        DragMove();
    }

    /// <summary>
    /// Both fields are required; the first empty one gets focus. Whitespace-only text passes.
    /// </summary>
    private void Confrim(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(TxtNo.Text))
        {
            TxtNo.Focus();
            return;
        }

        if (string.IsNullOrEmpty(TxtName.Text))
        {
            TxtName.Focus();
            return;
        }

        Callback(TxtNo.Text, TxtName.Text);
        Close();
    }

    private void Cancel(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
