/*
 * A named selectable option, where SelectValue holds the chosen value and Items holds the choices.
 */
using PropertyChanged;
using Stylet;

namespace Form.Model
{
    [AddINotifyPropertyChangedInterface]
    public class SelectControlItem
    {
        public string Name { get; set; }
        public int SelectValue { get; set; }

        public BindableCollection<Item> Items { get; set; }
    }
}
