/*
 * Skins of the program: a skin is a resource dictionary merged into the application's resources.
 * UseCustomSkins merges the one at a path (a file path or a pack address); RemoveResourceDictionary
 * takes out every merged dictionary loaded from the given source.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace Form
{
    public static class ControlHelper
    {
        public static void UseCustomSkins(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || Application.Current == null) return;
            // A file path that is not there is skipped; the current look then stays.
            if (Path.IsPathRooted(path) && !File.Exists(path)) return;
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri(path, UriKind.RelativeOrAbsolute)
            });
        }

        public static void RemoveResourceDictionary(string source)
        {
            if (Application.Current == null) return;
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            foreach (var d in dictionaries.Where(x => x.Source?.OriginalString == source).ToList())
            {
                dictionaries.Remove(d);
            }
        }
    }
}
