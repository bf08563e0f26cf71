/*
 * Where the program finds its reference files (shipped beside the program) and the user's own
 * copies (under the per-user folder), and cached file checks for macro paths.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

namespace Form.Services
{
    public static class ReferencePaths
    {
        private static readonly ConcurrentDictionary<string, bool> MacroDiscoveryCache =
            new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The user's configuration.</summary>
        public static string ConfigFile => Path.Combine(Infrastructure.AppData.RootPath, "Config", "config.json");

        /// <summary>The reference configuration shipped with the program.</summary>
        public static string ConfigFileReference => Path.Combine(AppContext.BaseDirectory, "Config", "config.json");

        /// <summary>The design tree chosen in the settings page.</summary>
        public static string UserTemplatesSource => Path.Combine(Infrastructure.AppData.RootPath, "Templates", "template.json");

        /// <summary>The design tree a new project starts from: the chosen one, else the shipped one.</summary>
        public static string TemplatesSource => File.Exists(UserTemplatesSource)
            ? UserTemplatesSource
            : Path.Combine(AppContext.BaseDirectory, "Templates", "template.json");

        /// <summary>The parameter file handed to EPLAN.</summary>
        public static string EplanParameterFile => Path.Combine(Infrastructure.AppData.RootPath, "Parameter", "parameters.txt");

        /// <summary>Whether a macro file exists; answers are cached until ClearMacroDiscoveryCache.</summary>
        public static bool FileExists(string path) =>
            !string.IsNullOrWhiteSpace(path) && MacroDiscoveryCache.GetOrAdd(path, File.Exists);

        public static void ClearMacroDiscoveryCache() => MacroDiscoveryCache.Clear();

        /// <summary>A preview stands in a "*" or "?" where its macro name is not chosen yet.</summary>
        public static bool IsPreviewPlaceholderPath(string path) =>
            !string.IsNullOrEmpty(path) && path.IndexOfAny(new[] { '*', '?' }) >= 0;
    }
}
