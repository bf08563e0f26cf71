/*
 * Helpers for the values of variable-range items: TitleIndex reads where the hexadecimal number of
 * a point title (such as "h01a") starts and how wide it is.
 */
namespace Form
{
    public static class ItemValueHelper
    {
        /// <summary>
        /// 标题编号：start 为末尾十六进制数字段之前的前缀长度，返回与该段等长的 '0' 填充串。
        /// "h01a" gives start 1 and "000"; a title without a trailing hex digit gives "".
        /// </summary>
        public static string TitleIndex(string title, out int start)
        {
            title ??= "";
            start = title.Length;
            while (start > 0 && char.IsAsciiHexDigit(title[start - 1])) start--;
            // A title made only of hex digits keeps its first character as the prefix.
            if (start == 0 && title.Length > 0) start = 1;
            return new string('0', title.Length - start);
        }
    }
}
