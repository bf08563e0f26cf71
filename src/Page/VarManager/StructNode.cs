/*
 * A node of the variable manager's structure tree. Key holds a slash-joined structure path or a
 * fixed key, Level gives its depth, Label the shown text and Children its sub-nodes.
 */
using Stylet;
using Stylet.Xaml;

namespace Form.Page.VarManager
{
    /// <summary>结构树节点</summary>
    public class StructNode : PropertyChangedBase
    {
        public const string KeyAll = "ALL";
        public const string KeyPublic = "PUBLIC";
        public const string KeyUnused = "UNUSED";

        public string Label { get; set; }
        public string Key { get; set; }
        public int Level { get; set; }

        public bool IsExpanded { get; set; }

        public BindableCollection<StructNode> Children { get; } = new BindableCollection<StructNode>();
    }
}
