/*
 * Dialog for adding a drawing sheet. It pre-fills the name, page count, a freshly generated number
 * and three file paths read from the config file. The user can browse to replace each path. On
 * confirm the values go back through the callback.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Form.Model;
using WinForms = System.Windows.Forms;

namespace Form.Page.AddSheet;

public partial class AddSheetView : Window
{
    /// <summary>
    /// Called with name, number, then the function-symbol, project-code and location-code paths, in
    /// that order. The page count is not passed.
    /// </summary>
    private Action<string, string, string, string, string> Callback;

    public AddSheetView(string sheetName, int pageCount, Action<string, string, string, string, string> callback)
    {
        InitializeComponent();
        var config = ConfigFile.Instance;
        TxtName.Text = sheetName;
        TxtPageCount.Text = pageCount.ToString();
        Callback = callback;
        // A new number is generated each time the dialog opens.
        TxtNo.Text = Util.GenerateUniqueId();
        TxtGnfp.Text = config.GetValue("GnfpPath");
        TxtGcdh.Text = config.GetValue("GcdhPath");
        TxtWzdh.Text = config.GetValue("WzdhPath");
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        DragMove();
    }

    private void Close(object sender, MouseButtonEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Only the name is required. The number and paths are passed even when empty, and the callback
    /// is called without a null check.
    /// </summary>
    private void Confrim(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(TxtName.Text))
        {
            TxtName.Focus();
            return;
        }

        Callback(TxtName.Text, TxtNo.Text, TxtGnfp.Text, TxtGcdh.Text, TxtWzdh.Text);
        Close();
    }

    private void Cancel(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Cancelling the file dialog leaves the current path unchanged.
    /// </summary>
    private void SelectGnfp(object sender, RoutedEventArgs e)
    {
        var dlg = new WinForms.OpenFileDialog
        {
            Title = "选择功能符号",
        };
        if (dlg.ShowDialog() == WinForms.DialogResult.OK)
            TxtGnfp.Text = dlg.FileName;
    }

    private void SelectGcdh(object sender, RoutedEventArgs e)
    {
        var dlg = new WinForms.OpenFileDialog
        {
            Title = "选择工程代号",
        };
        if (dlg.ShowDialog() == WinForms.DialogResult.OK)
            TxtGcdh.Text = dlg.FileName;
    }

    private void SelectWzdh(object sender, RoutedEventArgs e)
    {
        var dlg = new WinForms.OpenFileDialog
        {
            Title = "选择位置代号",
        };
        if (dlg.ShowDialog() == WinForms.DialogResult.OK)
            TxtWzdh.Text = dlg.FileName;
    }
}
