/*
 * The range grid's starts for the item dialogs: add a range (ModifyNodeView), edit a range's items
 * (ModiItemView) and copy a range several times (InputNumView for the count, then MultCopyView);
 * results are stored through XmlHelper like the other grid commands.
 */
using System;
using System.Linq;
using System.Windows;
using Form.Model;
using Form.Page.InputNum;
using Form.Page.ModiItem;
using Form.Page.ModifyNode;
using Form.Page.MultCopy;
using Stylet;

namespace Form.Page.MainMenu
{
    public partial class MainMenuView
    {
        /// <summary>
        /// 新增：a range named in an empty ModifyNodeView, stored with a new key after the selected
        /// table's last row.
        /// </summary>
        private void AddVarRow(object sender, RoutedEventArgs e)
        {
            if (!((DataContext as MainMenuViewModel)?.SelectedVarTabItem is VarTabItem tab)) return;
            new ModifyNodeView("", "", (no, name) =>
            {
                var newRange = new VarRange { ShebeiBiaoshi = tab.ShebeiBiaoshi, Er = Guid.NewGuid().ToString(), Row = tab.VarRanges.Count + 1, Name = name, No = no };
                EplanPorts.Method(transaction => XmlHelper.saveVarRanges(newRange));
                tab.VarRanges.Add(newRange);
            }) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// 编辑点号配置：the selected range's stored items, replaced by the edited list on confirm.
        /// </summary>
        private void EditVarItems(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainMenuViewModel;
            if (!(VarGrid.SelectedItem is VarRange range) || viewModel == null) return;
            string device = viewModel.VarTabItems[viewModel.SelectedIndex].ShebeiBiaoshi;
            var items = new BindableCollection<CopyItem>(XmlHelper.loadCopyItemsS(device, range.Er));
            new ModiItemView(items, (edited, imported) => XmlHelper.saveCopyItems(edited, device, range.Er)) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// 多次复制：MultCopyView starts from the selected range's items, its 数量 being the source plus
        /// the count from InputNumView, so that 自动编号 adds that many groups numbered on from the
        /// source; each group after the source becomes a new range after the last row, with its items
        /// stored.
        /// </summary>
        private void MultCopyVarRow(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainMenuViewModel;
            if (!(VarGrid.SelectedItem is VarRange range) || viewModel == null) return;
            VarTabItem tab = viewModel.VarTabItems[viewModel.SelectedIndex];
            int count = 0;
            new InputNumView(n => count = n) { Owner = this }.ShowDialog();
            if (count <= 0) return;
            var groups = new BindableCollection<BindableCollection<CopyItem>> { new BindableCollection<CopyItem>(XmlHelper.loadCopyItemsS(tab.ShebeiBiaoshi, range.Er)) };
            new MultCopyView(groups, true, copied =>
            {
                foreach (var group in copied.Skip(1))
                {
                    var newRange = new VarRange { ShebeiBiaoshi = tab.ShebeiBiaoshi, Er = Guid.NewGuid().ToString(), Row = tab.VarRanges.Count + 1, Name = range.Name, No = range.No };
                    EplanPorts.Method(transaction => XmlHelper.saveVarRanges(newRange));
                    tab.VarRanges.Add(newRange);
                    XmlHelper.saveCopyItems(group, tab.ShebeiBiaoshi, newRange.Er);
                }
            }) { Owner = this, TxtNum = { Text = (count + 1).ToString() } }.ShowDialog();
        }
    }
}
