/*
 * Holds one global variable's name, value, type and selectable items, and checks names against
 * reserved symbols. IsReservedName rejects names that equal an entry of RegexIndexToken.AllDevices
 * or an X/Y/P token. WordBoundaryPattern builds the regex used to find a token inside a compound
 * name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Stylet;
using PropertyChanged;
using dorsaRio.Model;

namespace Form.Model
{
    [AddINotifyPropertyChangedInterface]
    public class GlobalVariable
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }

        public string Value { get; set; }

        public BindableCollection<SaveControlItem> Items { get; set; }

        public int SelectValue { get; set; }

        /// <summary>在变量表中的次序：表格按它排序，上移/下移交换它。</summary>
        public int AddedOrder { get; set; }

        /// <summary>GUID（N 格式），新建变量时赋值。</summary>
        public string Id { get; set; }

        /// <summary>输入框中显示的默认值。</summary>
        public string DefaultValue { get; set; }

        public bool Visible { get; set; } = true;
        public bool Lock { get; set; }

        /// <summary>系统自带的基础变量，不可重命名。</summary>
        public bool IsBase { get; set; }

        /// <summary>列表变量的选项文字。</summary>
        public List<string> ListItems { get; set; }

        /// <summary>
        /// 选项表：字符串类型时为空的 string[2, 0]，列表类型时每个选项一对 [KeyName, Name]；
        /// object 让两种形状都能写入，并可由 JSON 读回。
        /// </summary>
        public object Array { get; set; }

        /// <summary>EPLAN 端对应的变量组对象（仅运行时）。</summary>
        [JsonIgnore]
        public MasterDataConfig.DataB.AQV AQV { get; set; }

        /// <summary>
        /// 不可用作为全局变量名的标识符：设备代号及其正则分段令牌。
        /// </summary>
        public static readonly string[] ReservedIndexTokens = { "P", "p", "X", "x", "Y", "y" };

        /// <summary>
        /// 判断名称是否为受保护的保留符号（设备代号或 X/Y/P 分段令牌）。
        /// 用于：编辑全局变量时禁止重命名为底层设备代号或分段令牌。
        /// </summary>
        public static bool IsReservedName(string name)
        {
            // Null or blank names are never reserved. Other names are trimmed and then compared
            // ordinally, so case matters: " y " is reserved, but "Y1" is not.
            if (string.IsNullOrWhiteSpace(name)) return false;
            var trimmed = name.Trim();
            foreach (var s in RegexIndexToken.AllDevices)
            {
                if (string.Equals(s, trimmed, StringComparison.Ordinal)) return true;
            }
            foreach (var t in ReservedIndexTokens)
            {
                if (string.Equals(t, trimmed, StringComparison.Ordinal)) return true;
            }
            return false;
        }

        /// <summary>
        /// 生成「词首/右独立」正则模式（与 RegexIndexToken 同写法）：
        /// (?&lt;=^|_|\d)Token(?=\d)
        /// 用于：含下划线/数字的组合式全局变量名（如"输出_Y1_CTRL1"中的 Y1）。
        /// </summary>
        public static string WordBoundaryPattern(string token)
        {
            var escaped = RegexIndexToken.EscapeRegex(token);
            // The token must follow the start of the name, an underscore or a digit, and must be
            // followed by a digit. For token Y, "Out_Y1" matches, but "XY1" and "Y_" do not.
            return $"(?<=^|_|\\d){escaped}(?=\\d)";
        }
    }
}
