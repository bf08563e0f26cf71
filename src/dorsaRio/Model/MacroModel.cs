/*
 * One macro or macro set a node of the template tree can place.
 */
using PropertyChanged;

namespace dorsaRio.Model
{
    [AddINotifyPropertyChangedInterface]
    public class MacroModel
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public string AbsolutePath { get; set; }
    }
}
