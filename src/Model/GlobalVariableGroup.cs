/*
 * A group of global variables: the list a variable view shows. A new group is empty.
 */
using Stylet;

namespace Form.Model
{
    public class GlobalVariableGroup
    {
        public BindableCollection<GlobalVariable> Variables { get; set; } = new BindableCollection<GlobalVariable>();
    }
}
