/*
 * One range of a device's variable table, shown as a row of the main window's range grid: the
 * device it belongs to (ShebeiBiaoshi), its key (Er), its 1-based row, name and number, and the id
 * under which it is stored (NowId, 0 until stored).
 */
using PropertyChanged;

namespace Form.Model
{
    [AddINotifyPropertyChangedInterface]
    public class VarRange
    {
        public int NowId { get; set; }

        public string ShebeiBiaoshi { get; set; }

        public string Er { get; set; }

        public int Row { get; set; }

        public string Name { get; set; }

        public string No { get; set; }
    }
}
