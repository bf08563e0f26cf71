/*
 * The colours notes are drawn in, taken from a skin file: each 'note-<name>' followed on its line
 * by a colour (#RRGGBB or #AARRGGBB), as in 'note-warn: #FF8800;' or x:Key="note-warn"
 * Color="#FF8800", becomes an application brush resource under the key 'note-<name>'.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace Form.Services
{
    public static class NoteColorHelper
    {
        private static readonly Regex Declaration = new Regex(@"(note-[\w-]+)[^#\r\n]*(#(?:[0-9A-Fa-f]{8}|[0-9A-Fa-f]{6}))\b");
        private static readonly List<string> LoadedKeys = new List<string>();

        /// <summary>Replaces the note colours with those of the skin file; a missing file leaves none.</summary>
        public static void LoadScheme(string qssPath)
        {
            ResourceDictionary resources = Application.Current?.Resources;
            if (resources == null) return;
            foreach (string key in LoadedKeys) resources.Remove(key);
            LoadedKeys.Clear();
            string text = File.Exists(qssPath) ? File.ReadAllText(qssPath) : string.Empty;
            foreach (Match m in Declaration.Matches(text))
            {
                resources[m.Groups[1].Value] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(m.Groups[2].Value));
                LoadedKeys.Add(m.Groups[1].Value);
            }
        }

        /// <summary>The note colours of the default skin.</summary>
        public static void LoadDefaultScheme() => LoadScheme(Resource.QssPath);
    }
}
