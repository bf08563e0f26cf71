/*
 * Compares two values as strings. When both end in digits it orders them by that trailing number,
 * ignoring everything before it; otherwise it uses ordinal comparison, with null treated as empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Form.Page.VarManager
{
    /// <summary>自然排序（两边都以数字结尾时按末尾数字比较，否则按序数比较）</summary>
    public sealed class VarNameNaturalComparer : IComparer
    {
        public static readonly VarNameNaturalComparer Instance = new VarNameNaturalComparer();

        private VarNameNaturalComparer() { }

        public int Compare(object x, object y)
        {
            string a = x?.ToString() ?? "";
            string b = y?.ToString() ?? "";

            if (TryTrailingNumber(a, out int numberA) && TryTrailingNumber(b, out int numberB))
                return numberA.CompareTo(numberB);
            return string.Compare(a, b, StringComparison.Ordinal);
        }

        private static bool TryTrailingNumber(string s, out int number)
        {
            // Trailing whitespace after the digits is allowed. A number too large for int makes
            // TryParse fail, and the comparison then falls back to ordinal.
            var match = Regex.Match(s ?? "", @"(\d+)\s*$");
            if (match.Success) return int.TryParse(match.Groups[1].Value, out number);
            number = 0;
            return false;
        }
    }
}
