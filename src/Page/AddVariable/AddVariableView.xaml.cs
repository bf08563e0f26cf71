/*
 * Dialog for adding or editing a global variable. The constructor fills the fields when an
 * existing variable is given. Confirm checks the name, builds a new GlobalVariable from the fields
 * and passes it to the caller's callback. The window closes only if the callback approves.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Form.Manager;
using Form.Model;

namespace Form.Page.AddVariable;

public partial class AddVariableView : Window
{
    /// <summary>
    /// Allows only letters, digits, underscore, hyphen and dot, with at least one character, so
    /// spaces are rejected.
    /// </summary>
    private static readonly Regex NameRegex = new(@"^[A-Za-z0-9_\-.]+$");
    private readonly Func<GlobalVariable, bool> _onConfirm;
    private readonly GlobalVariable _editing;

    public AddVariableView(GlobalVariable editing, Func<GlobalVariable, bool> onConfirm)
    {
        InitializeComponent();
        _editing = editing;
        _onConfirm = onConfirm;

        TxtTitle.Text = editing == null ? "添加" : "编辑";

        if (editing != null)
        {
            TxtName.Text = editing.Name;
            TxtDesc.Text = editing.Description ?? "";
            SelectType(editing.Type);
            TxtValue.Text = editing.DefaultValue ?? "";
        }
    }

    /// <summary>
    /// Uses the selected item's Tag first, then tries to parse the combo box text as a
    /// VariableType, and finally falls back to STRING.
    /// </summary>
    private string SelectedType()
    {
        if (CbxType.SelectedItem is ComboBoxItem it && it.Tag != null) return it.Tag.ToString();
        if (Enum.TryParse(CbxType.Text, out VariableType t)) return t.ToString();
        return VariableType.STRING.ToString();
    }

    /// <summary>
    /// Compares against item Tags ignoring case, so "bool" matches a "BOOL" tag; an unknown or null
    /// type selects the first item.
    /// </summary>
    private void SelectType(string type)
    {
        foreach (ComboBoxItem it in CbxType.Items)
            if (string.Equals(it.Tag?.ToString(), type, StringComparison.OrdinalIgnoreCase))
            {
                CbxType.SelectedItem = it;
                return;
            }
        CbxType.SelectedIndex = 0;
    }

    private void CbxType_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A BOOL default value can't be typed in. Any text already in the box is kept and is still
        // sent on confirm.
        TxtValue.IsReadOnly = SelectedType() == VariableType.BOOL.ToString();
    }

    private void Confirm(object sender, RoutedEventArgs e)
    {
        IGlobalVariableManager mgr = GlobalVariableManager.Instance;
        var name = TxtName.Text?.Trim();
        if (string.IsNullOrEmpty(name))
        {
            TxtTip.Text = "名称不可为空";
            return;
        }
        if (!NameRegex.IsMatch(name))
        {
            TxtTip.Text = "名称仅支持文本、数字、下划线、横线、点";
            return;
        }
        // Passes the edited variable's current name, or null when adding, together with the new
        // name.
        if (!mgr.IsCheckNameUnique(name, _editing?.Name))
        {
            TxtTip.Text = "已存在相同全局变量";
            return;
        }

        // The dialog stays open unless the callback returns true. With no callback it never closes
        // here.
        if (_onConfirm?.Invoke(new GlobalVariable
            {
                Name = name,
                Description = TxtDesc.Text,
                Type = SelectedType(),
                DefaultValue = TxtValue.Text,
            }) == true)
            DialogResult = true;
    }

    /// <summary>在公式编辑器中编辑值，候选为工程中的全局变量；确定后写回值框。</summary>
    private void EditFormula(object sender, RoutedEventArgs e)
    {
        var candidates = (Page.Variables.GlobalVariableHelper.Current?.Variables ?? new Stylet.BindableCollection<GlobalVariable>())
            .Select(v => new dorsaRio.Control.FormulaCandidate { Kind = "变量", Label = $"{v.Name} {v.Description}".Trim(), Token = v.Name })
            .ToList();
        var editor = new FormulaEditor.FormulaEditorView(TxtValue.Text, candidates) { Owner = this };
        if (editor.ShowDialog() == true) TxtValue.Text = editor.ResultText;
    }

    private void Cancel(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Close(object sender, MouseButtonEventArgs e)
    {
        Close();
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
            DragMove();
    }
}
