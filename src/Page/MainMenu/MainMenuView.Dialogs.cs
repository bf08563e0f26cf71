/*
 * The range grid's starts for the item dialogs: edit a range's items (ModiItemView) and copy a
 * range several times (InputNumView for the count, then MultCopyView); results are stored through
 * XmlHelper like the other grid commands.
 */
using System;
using System.Windows;
using Form.Model;
using Form.Page.InputNum;
using Form.Page.ModiItem;
using Form.Page.MultCopy;
using Newtonsoft.Json;
using Stylet;

namespace Form.Page.MainMenu
{
    public partial class MainMenuView
    {
        /// <summary>
        /// 编辑点号配置：the selected range's stored items, replaced by the edited list on confirm.
        /// </summary>
        private void EditVarItems(object sender, RoutedEventArgs e)
        {
            var packer = DataContext as MainMenuViewModel;
            if (!(VarGrid.SelectedItem is VarRange range) || packer == null) return;
            string device = packer.VarTabItems[packer.SelectedIndex].ShebeiBiaoshi;
            var items = new BindableCollection<CopyItem>(XmlHelper.loadCopyItemsS(device, range.Er));
            new ModiItemView(items, (edited, imported) => XmlHelper.saveCopyItems(edited, device, range.Er)) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// 多次复制：the count from InputNumView gives that many copies of the selected range's items;
        /// each confirmed group becomes a new range after the last row, with its items stored.
        /// </summary>
        private void MultCopyVarRow(object sender, RoutedEventArgs e)
        {
            var packer = DataContext as MainMenuViewModel;
            if (!(VarGrid.SelectedItem is VarRange range) || packer == null) return;
            VarTabItem tab = packer.VarTabItems[packer.SelectedIndex];
            int count = 0;
            new InputNumView(n => count = n) { Owner = this }.ShowDialog();
            if (count <= 0) return;
            string json = JsonConvert.SerializeObject(XmlHelper.loadCopyItemsS(tab.ShebeiBiaoshi, range.Er));
            var groups = new BindableCollection<BindableCollection<CopyItem>>();
            for (int i = 0; i < count; i++) groups.Add(JsonConvert.DeserializeObject<BindableCollection<CopyItem>>(json));
            new MultCopyView(groups, true, copied =>
            {
                foreach (var group in copied)
                {
                    var dto = new VarRange { ShebeiBiaoshi = tab.ShebeiBiaoshi, Er = Guid.NewGuid().ToString(), Row = tab.VarRanges.Count + 1, Name = range.Name, No = range.No };
                    EplanPorts.Method(transaction => XmlHelper.saveVarRanges(dto));
                    tab.VarRanges.Add(dto);
                    XmlHelper.saveCopyItems(group, tab.ShebeiBiaoshi, dto.Er);
                }
            }) { Owner = this }.ShowDialog();
        }
    }
}
