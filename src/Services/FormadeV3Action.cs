/*
 * Settings a configuration is resolved to when it is loaded: the drawing standard (a project's own
 * before the configuration's, a legacy reference never), the layout and function-area schemes a
 * legacy configuration lacks, and asset paths relative to the document folder.
 */
using Form.Model;
using System;
using System.IO;

namespace Form.Services
{
    public static class FormadeV3Action
    {
        /// <summary>
        /// The project's drawing standard, else the configuration's, else the configuration's
        /// default; a legacy reference is passed over.
        /// </summary>
        public static DrawingStandard ResolveForProjectLoad(ConfigFile config, FormProject project)
        {
            if (project?.DrawingStandard != null && project.DrawingStandard.Kind != DrawingStandardKind.LegacyRef)
                return project.DrawingStandard;
            if (config.DrawingStandard != null && config.DrawingStandard.Kind != DrawingStandardKind.LegacyRef)
                return config.DrawingStandard;
            return config.ResolveDefaultDrawingStandard();
        }

        /// <summary>A configuration without layout or function-area schemes takes the defaults.</summary>
        public static ConfigFile ResolveLegacyCrTaxonomyForLoad(ConfigFile config)
        {
            config.LayoutScheme ??= config.DefaultLayoutScheme;
            config.FunctionAreaSchemes ??= config.DefaultFunctionAreaSchemes;
            return config;
        }

        /// <summary>
        /// The full path an asset text names: environment variables expanded, a relative path
        /// taken under the document folder (the program's folder when there is none).
        /// </summary>
        public static string ResolveAssetText(ConfigFile config, string text)
        {
            string path = Environment.ExpandEnvironmentVariables(text.Trim());
            string folder = string.IsNullOrWhiteSpace(config.DocumentFolder) ? AppContext.BaseDirectory : config.DocumentFolder;
            return Path.GetFullPath(Path.IsPathRooted(path) ? path : Path.Combine(folder, path));
        }
    }
}
