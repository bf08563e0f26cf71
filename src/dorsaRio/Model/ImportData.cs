/*
 * One component row read from an import workbook: structure name, parts name, description,
 * function category and the page it is meant for. End marks the last row of a merged structure.
 */
using System.Text.RegularExpressions;

namespace dorsaRio.Model
{
    public class ImportData
    {
        public string ComponentName { get; set; }
        public string PartsName { get; set; }
        public string Desc { get; set; }
        public string FunctionCategory { get; set; }
        /// <summary>The page the row is meant for: the number in its structure name ('A12-3' gives '12').</summary>
        public string Page => Regex.Match(ComponentName ?? "", @"^[A-Za-z](\d+)-\d+$").Groups[1].Value;
        public bool End { get; set; }
    }
}
