/*
 * One device variable table as a tab of the main window: its text (Catalog), the device it
 * belongs to (ShebeiBiaoshi), the table's label (DevTabIdStr), its ranges in row order and the
 * item settings shown for it.
 */
using PropertyChanged;
using Stylet;

namespace Form.Model
{
    [AddINotifyPropertyChangedInterface]
    public class VarTabItem
    {
        public string Catalog { get; set; }

        public string ShebeiBiaoshi { get; set; }

        public string DevTabIdStr { get; set; }

        public BindableCollection<VarRange> VarRanges { get; set; } = new BindableCollection<VarRange>();

        public BindableCollection<CopyItem> CopyItems { get; set; } = new BindableCollection<CopyItem>();
    }
}
