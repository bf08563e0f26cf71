/*
 * One form control read from a macro file: its name, type, text with {variable} placeholders, the
 * variable a dropdown selects and the tag of a count control.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Form.Model;

namespace dorsaRio.Util
{
    public class MarcoControl
    {
        private static readonly Regex Placeholder = new Regex(@"\{([^{}]+)\}");

        public string Name { get; set; }
        public string Type { get; set; }
        public string Text { get; set; }
        public string SelectText { get; set; }
        public string SelectTag { get; set; }

        /// <summary>The macro file holding the control, relative to the library root.</summary>
        public string MacroFilePath { get; set; }

        /// <summary>The trimmed placeholder names in Text, once per use.</summary>
        public List<string> GetOriginValueList() =>
            Placeholder.Matches(Text ?? string.Empty)
                .Select(m => m.Groups[1].Value.Trim())
                .Where(n => n.Length > 0)
                .ToList();

        /// <summary>
        /// The definition of a list variable named varName with the given items; null for a blank
        /// name.
        /// </summary>
        public static GlobalVariableDef BuildDefModel(string varName, IList<string> items)
        {
            if (string.IsNullOrWhiteSpace(varName)) return null;
            return new GlobalVariableDef
            {
                Name = varName.Trim(),
                Type = "list",
                Items = items == null ? new List<string>() : new List<string>(items)
            };
        }
    }
}
