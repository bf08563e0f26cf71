/*
 * The parameter text handed to EPLAN: one tab-separated line per variable definition
 * (name, type, value, description, list items joined by '|'), written over a baseline text.
 */
using Form.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Form.Services
{
    public class ParameterDefinitionFile
    {
        /// <summary>
        /// The baseline's lines with the definitions written in: a baseline line naming a defined
        /// variable (ignoring case) is replaced in place, other definitions follow at the end, and
        /// comment ('#') and blank lines stay. A missing baseline starts from nothing.
        /// </summary>
        public string WriteParameterText(string baselinePath, IEnumerable<GlobalVariableDef> definitions)
        {
            var pending = new List<GlobalVariableDef>();
            foreach (GlobalVariableDef def in definitions ?? Enumerable.Empty<GlobalVariableDef>())
            {
                if (string.IsNullOrWhiteSpace(def?.Name)) continue;
                pending.RemoveAll(x => string.Equals(x.Name, def.Name, StringComparison.OrdinalIgnoreCase));
                pending.Add(def);
            }
            var text = new StringBuilder();
            string[] baseline = File.Exists(baselinePath) ? File.ReadAllLines(baselinePath) : new string[0];
            foreach (string line in baseline)
            {
                string name = line.StartsWith("#") ? null : line.Split('\t')[0].Trim();
                GlobalVariableDef def = pending.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                text.AppendLine(def == null ? line : LineOf(def));
                pending.Remove(def);
            }
            foreach (GlobalVariableDef def in pending) text.AppendLine(LineOf(def));
            return text.ToString();
        }

        private static string LineOf(GlobalVariableDef def) =>
            string.Join("\t", def.Name.Trim(), def.Type ?? "", def.Value ?? "", def.Description ?? "",
                string.Join("|", def.Items ?? new List<string>()));
    }
}
