/*
 * Naming rules for variables made from control names: a name holding a special reserved word
 * (PLCNumber, 图纸编号) or equal to a reserved device/index symbol cannot become a variable.
 */
using System;
using System.Linq;
using Form.Model;

namespace Form.Services
{
    public static class VarNameRules
    {
        /// <summary>控件名中不可出现的特殊保留字。</summary>
        public static readonly string[] SpecialWords = { "PLCNumber", "图纸编号" };

        /// <summary>名称含特殊保留字，或本身是保留符号（设备代号、X/Y/P）。空名不算。</summary>
        public static bool IsSpecialName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return false;
            return SpecialWords.Any(w => name.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0)
                || GlobalVariable.IsReservedName(name);
        }
    }
}
