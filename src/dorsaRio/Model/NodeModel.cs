/*
 * Describes a condition-driven tree shown in a WPF TreeView. Each NodeModel has a condition string
 * Exp, a MacroType that chooses between a macro and a macro set, its Macros, and its Eles. Eles
 * are EleModel combo boxes that are grouped under the node. MacroType and EleModel each hold a
 * list of SelectionModel entries and an int for the chosen entry. IsSelected and IsShow follow
 * TreeView selection and expansion. PropertyChanged.Fody adds change notification to every
 * property.
 */
using PropertyChanged;
using Stylet;

namespace dorsaRio.Model
{
   /// <summary>
   /// IsChecked serves the node checkbox and is separate from IsSelected, which tracks TreeView
   /// selection. IsErr shows the exclamation mark. No property is initialized here, so Macros, Eles
   /// and MacroType stay null until a caller assigns them.
   /// </summary>
   [AddINotifyPropertyChangedInterface]
   public class NodeModel
    {
       /// <summary>
       /// 节点名称
       /// </summary>
        public string NodeName { get; set; }

        /// <summary>
        /// 是否选中  节点图checkbox用
        /// </summary>
        public bool IsChecked { get; set; }

        /// <summary>
        /// 类型名称 
        /// </summary>
        public  MacroType MacroType { get; set; }

        /// <summary>
        /// 宏集合
        /// </summary>
        public BindableCollection<MacroModel> Macros { get; set; }

        /// <summary>
        /// 条件
        /// </summary>
        public string Exp { get; set; }

        /// <summary>
        /// 变量集合
        /// </summary>
        public BindableCollection<EleModel> Eles { get; set; }
        /// <summary>
        /// 树状图TreeView中 是否被选中
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// 树状图TreeView中 是否需要展开
        /// </summary>
        public bool IsShow { get; set; }

        /// <summary>
        /// 是否显示感叹号
        /// </summary>
        public bool IsErr { get; set; }
    }

    /// <summary>
    /// 宏的类型   宏或宏集
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class MacroType
    {
        /// <summary>
        /// 显示的名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 选中
        /// </summary>
        public  int SelectValue { get; set; }

        /// <summary>
        /// 不含表达式
        /// </summary>
        public  BindableCollection<SelectionModel> Items { get; set; }
    }

    /// <summary>
    /// 多个宏或宏集  组成一个组合框  （一个ComboBox）
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class EleModel
    {
        /// <summary>
        /// 组合框名称
        /// </summary>
        public string EleName { get; set; }

        /// <summary>
        /// 类型名称
        /// </summary>
        public  string  EleType { get; set; }

        /// <summary>
        /// 类型下拉框元素
        /// </summary>
        public  BindableCollection<SelectionModel> CbxSelections { get; set; }
        /// <summary>
        /// 类型下拉框值
        /// </summary>
        public  int CbxValue { get; set; }

        /// <summary>
        /// 勾选项 （如果没有勾选项  默认值是true）
        /// </summary>
        public  bool ChkValue { get; set; }

        /// <summary>
        /// 条件
        /// </summary>
        public  string Exp { get; set; }

        /// <summary>
        /// 树状图TreeView中 是否被选中
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// 树状图TreeView中 是否需要展开
        /// </summary>
        public bool IsShow { get; set; }
    }

    /// <summary>
    /// 选项
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class SelectionModel
    {
        /// <summary>
        /// 选项名称
        /// </summary>
        public  string SelectionName { get; set; }
    }
}
