/*
 * Dialog for defining contact pairs. The user picks or types positive and negative contact labels
 * and a starting identifier. All five values go back through the callback once each is filled in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Form.Manager;
using Form.Model;

namespace Form.Page.AddInterrupt;

public partial class AddInterruptView : Window
{
    private Action<string, string, string, string, string> Callback;

    public AddInterruptView(ConfigFile configFile, Action<string, string, string, string, string> callback)
    {
        InitializeComponent();
        Callback = callback;
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        try { DragMove(); } catch { }
    }

    private void Close(object sender, MouseButtonEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Each check stops at the first missing value with a warning. For the two label combo boxes,
    /// "无" counts as no selection.
    /// </summary>
    private void Confrim(object sender, RoutedEventArgs e)
    {
        //验证前端用户输入数据正确性
        if (cbbPostivelbl.Text == "无" || cbbPostivelbl.Text == "")
        {
            HandyControl.Controls.MessageBox.Warning("请先选择正极触头标识！", "警告");
            return;
        }

        if (TxtPostiveIdentifier.Text == "")
        {
            HandyControl.Controls.MessageBox.Warning("请先输入正极触头标识！", "警告");
            return;
        }

        if (cbbNegativelbl.Text == "无" || cbbNegativelbl.Text == "")
        {
            HandyControl.Controls.MessageBox.Warning("请先选择负极触头标识！", "警告");
            return;
        }

        if (TxtnegativeIdentifier.Text == "")
        {
            HandyControl.Controls.MessageBox.Warning("请先输入负极触头标识！", "警告");
            return;
        }

        if (TxtIdentifierNo.Text == "")
        {
            HandyControl.Controls.MessageBox.Warning("请先输入触头标识起始！", "警告");
            return;
        }

        Callback(cbbPostivelbl.Text, TxtPostiveIdentifier.Text, cbbNegativelbl.Text, TxtnegativeIdentifier.Text,
            TxtIdentifierNo.Text);
        Close();
    }

    private void Cancel(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Fills the positive identifier from the config entry for the chosen item. The first item is
    /// skipped in the numbering, so index 2 reads DefaultLabel_Name_1. Choosing "无" clears the box.
    /// </summary>
    private void cbbPostivelbl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ConfigFile configFile = ConfigFile.Instance;
        if (cbbPostivelbl.SelectedIndex <= 0)
            TxtPostiveIdentifier.Text = "";
        else
            TxtPostiveIdentifier.Text = configFile.GetValue($"DefaultLabel_Name_{cbbPostivelbl.SelectedIndex - 1}");
    }

    /// <summary>
    /// Same mapping as the positive side, applied to the negative identifier.
    /// </summary>
    private void cbbNegativelbl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ConfigFile configFile = ConfigFile.Instance;
        if (cbbNegativelbl.SelectedIndex <= 0)
            TxtnegativeIdentifier.Text = "";
        else
            TxtnegativeIdentifier.Text = configFile.GetValue($"DefaultLabel_Name_{cbbNegativelbl.SelectedIndex - 1}");
    }
}
