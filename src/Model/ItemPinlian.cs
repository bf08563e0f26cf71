/*
 * A group of point titles sharing one name suffix, used when copying point configurations: Name is
 * the suffix after the dash (such as "X1"), Sheets hold each title without the dash and suffix and
 * its placeholder, and IsByPeiZhi marks a group built from the configuration.
 */
using PropertyChanged;
using Stylet;

namespace Form.Model
{
    [AddINotifyPropertyChangedInterface]
    public class ItemPinlian
    {
        public string Name { get; set; }
        public bool IsByPeiZhi { get; set; }
        public BindableCollection<Sheet> Sheets { get; set; }
    }
}
