/*
 * Text helpers for numbering: HasIntChars splits a value around its first run of digits so that
 * the number can be replaced and the text around it kept.
 */
namespace Form
{
    public static class StringHelper
    {
        /// <summary>
        /// 拆分首段数字：前缀文本 header、前导零 zeros、其余数字 digits、后缀文本 tail、数值 number。
        /// "K007B" gives "K", "00", "7", "B", 7; text without digits is all header with number 0;
        /// null gives empty parts and 0. Returns whether a digit was found.
        /// </summary>
        public static bool HasIntChars(string value, out string header, out string zeros, out string tail, out string digits, out int number)
        {
            value ??= "";
            int start = 0;
            while (start < value.Length && !char.IsAsciiDigit(value[start])) start++;
            int end = start;
            while (end < value.Length && char.IsAsciiDigit(value[end])) end++;
            header = value.Substring(0, start);
            tail = value.Substring(end);
            string run = value.Substring(start, end - start);
            string rest = run.TrimStart('0');
            // A run of zeros keeps its last zero as the number.
            if (rest.Length == 0 && run.Length > 0) rest = "0";
            zeros = run.Substring(0, run.Length - rest.Length);
            digits = rest;
            number = int.TryParse(rest, out int n) ? n : 0;
            return run.Length > 0;
        }
    }
}
