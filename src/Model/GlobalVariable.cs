/*
 * Holds one global variable's name, value, type and selectable items, and checks names against
 * reserved symbols. IsReservedName rejects names that equal an entry of RegexIndexToken.AllDevices
 * or an X/Y/P token. WordBoundaryPattern builds the regex used to find a token inside a compound
 * name.
 */
using System;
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
