/*
 * Stores the saved state of one form field, a text box or combo box, for JSON round trips. Each
 * combo box entry is a SaveControlItem in Items. PropertyChanged.Fody adds change notification to
 * every auto-property, so WPF bindings update when values change.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.Collections.Generic;

namespace dorsaRio.Model
{
    [AddINotifyPropertyChangedInterface]
    public class SaveControl : GroupModel
    {
        /// <summary>
        /// placeholder name
        /// </summary>
        public string TextPlaceHolderName { get; set; }

        /// <summary>
        /// 控件的名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// textbox 的类型
        /// </summary>
        public string ComponentType { get; set; }

        /// <summary>
        /// 下拉框/计数控件的源数据清单
        /// </summary>
        public SaveControlType Type { get; set; } = new SaveControlType();

        /// <summary>
        /// 下拉框/计数控件的 # / % 绑定标记
        /// </summary>
        public string SelectTag { get; set; }

        /// <summary>
        /// textbox combobox 的选中项
        /// </summary>
        public int SelectValue { get; set; }

        /// <summary>
        /// textbox combobox的值
        /// </summary>
        public string TextValue { get; set; }

        /// <summary>
        /// JsonIgnore keeps Newtonsoft.Json from writing or reading this value, so after
        /// deserialization it is null until code sets it.
        /// </summary>
        [JsonIgnore]
        public string ModifyTextValue { get; set; }

        /// <summary>
        /// comobox的列表
        /// </summary>
        public Stylet.BindableCollection<SaveControlItem> Items { get; set; }

        /// <summary>
        /// bound global variable
        /// </summary>
        public string BoundGlobalVar { get; set;}

        /// <summary>AUTO：值由控件自身决定；MANUAL：值来自绑定的全局变量。</summary>
        public VarSourceMode VarSource { get; set; }

        /// <summary>控件所在宏文件（相对库根）</summary>
        public string MacroFilePath { get; set; }
    }

    /// <summary>Where a control's value comes from.</summary>
    public enum VarSourceMode
    {
        AUTO,
        MANUAL
    }

    /// <summary>
    /// The item list of a dropdown or count control.
    /// </summary>
    public class SaveControlType
    {
        public List<string> Items { get; set; }
    }

    /// <summary>
    /// JsonProperty("Name") fixes the serialized key, so renaming the C# property still reads saved
    /// files.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class SaveControlItem
    {
        /// <summary>
        /// combobox的值
        /// </summary>
        [JsonProperty("Name")]
        public string Name { get; set; }

        /// <summary>选项的键</summary>
        public string KeyName { get; set; }
    }
}
