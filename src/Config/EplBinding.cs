/*
 * Finds installed EPLAN versions under the current user's registry and binds the add-on to one
 * install's bin folder, so native DLLs and managed assemblies load from there. GetInstalled reads
 * the registry. LoadPreference and SavePreference keep the user's choice in a JSON file and turn
 * it back into an install. Bind should run once, before any EPLAN assembly is needed: it sets the
 * native DLL search folder, hooks AssemblyResolve, and records BoundBinPath and BoundVersion for
 * OnResolve to use. ResolveW3uBinFolder is separate: it scans registry and fixed folders for one
 * that holds two required assemblies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Form.Config
{
    /// <summary>
    /// Binds the W3U UI assemblies to a specific EPLAN install by DLL folder path.
    /// Call Bind(binPath) ONCE early in the add-on load (before any EPLAN UI assembly is resolved).
    /// </summary>
    public static class EplBinding
    {
        private const string RegistryRoot = @"SOFTWARE\EPLAN\Eplan W3\Platform";

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Set to 1 by the first successful Bind and never reset, so only one install can be bound
        /// per process.
        /// </summary>
        private static int _bound;

        /// <summary>The DLL folder this session is bound to (set once by Bind).</summary>
        public static string BoundBinPath { get; private set; }
        /// <summary>The EPLAN version string for the bound install (e.g. "2.9"); empty if unknown.</summary>
        public static string BoundVersion { get; private set; }

        /// <summary>One installed EPLAN product, derived from a HKCU Version subkey.</summary>
        public class EplanInstall
        {
            /// <summary>Registry subkey name, e.g. "2.9" or "2024" (also the uinstance name).</summary>
            public string Version { get; set; }

            /// <summary>Full BinPath string value (the folder containing Eplan.EplApi.Base.dll).</summary>
            public string BinPath { get; set; }

            /// <summary>Friendly label for the UI dropdown.</summary>
            public string Display { get { return "EPLAN " + Version + "  (" + BinPath + ")"; } }
        }

        /// <summary>
        /// Enumerate all installed EPLAN versions from HKCU Eplan W3 Platform Version subkeys.
        /// A subkey without a BinPath value gets one derived from the subkey name.
        /// </summary>
        public static List<EplanInstall> GetInstalled()
        {
            // Any registry error is caught below, so callers get whatever was gathered so far, or
            // an empty list, and never an exception.
            var results = new List<EplanInstall>();
            try
            {
                using (var platformKey = Registry.CurrentUser.OpenSubKey(RegistryRoot))
                {
                    if (platformKey == null) return results;
                    var versionNames = platformKey.GetSubKeyNames();
                    foreach (var versionName in versionNames)
                    {
                        using (var versionKey = platformKey.OpenSubKey(versionName))
                        {
                            if (versionKey == null) continue;
                            var binPath = versionKey.GetValue("BinPath") as string;
                            // A subkey with no BinPath, or an empty one, still counts as an
                            // install, with a folder built from its name, so the path may not
                            // exist on disk.
                            if (string.IsNullOrEmpty(binPath))
                                binPath = @"C:\Program Files\EPLAN\Platform\" + versionName + @"\Bin";
                            results.Add(new EplanInstall { Version = versionName, BinPath = binPath });
                        }
                    }
                }
            }
            catch { }

            // Order the picker/bind list by version, descending.
            return results.OrderByDescending(i => i.Version).ToList();
        }

        /// <summary>
        /// Bind the install at binPath: set the DLL search path to that folder and hook
        /// AssemblyResolve to probe it. Idempotent (later calls are ignored).
        /// </summary>
        public static bool Bind(string binPath)
        {
            // Once bound, later calls return true even for a different folder, and the first
            // binding stays in force.
            if (_bound == 1) return true;
            if (!Directory.Exists(binPath)) return false;
            // The folder must exist and be accepted by the OS as the DLL search directory before
            // anything is recorded; on either failure nothing is hooked and _bound stays 0.
            if (!SetDllDirectory(binPath)) return false;

            // Trailing slashes are trimmed so the lookup below matches either form, e.g.
            // "C:\X\Bin\" and a registry value "C:\X\Bin" compare equal, ignoring case.
            var normBin = binPath.TrimEnd('\\', '/');
            // The handler is attached before BoundBinPath is set, and until then OnResolve returns
            // null.
            AppDomain.CurrentDomain.AssemblyResolve += OnResolve;
            _bound = 1;
            BoundBinPath = normBin;
            // BoundVersion is the subkey name of the first install whose BinPath matches, or empty
            // when the bound folder is not among the registry entries.
            BoundVersion = GetInstalled()
                .Find(i => string.Equals((i.BinPath ?? "").TrimEnd('\\', '/'), normBin, System.StringComparison.OrdinalIgnoreCase))
                ?.Version ?? "";
            return true;
        }

        private static Assembly OnResolve(object sender, ResolveEventArgs args)
        {
            var bin = BoundBinPath;
            if (string.IsNullOrEmpty(bin)) return null;

            // Only the simple name is used, so version, culture and key token are ignored, e.g.
            // "Eplan.EplApi.Base, Version=..., Culture=neutral" becomes "Eplan.EplApi.Base.dll".
            var name = new AssemblyName(args.Name).Name;
            // A .dll file is tried before an .exe file, and the first one that exists is loaded
            // from the bound folder.
            foreach (var candidate in new[] { name + ".dll", name + ".exe" })
            {
                var fullPath = Path.Combine(bin, candidate);
                if (File.Exists(fullPath))
                    return Assembly.LoadFrom(fullPath);
            }
            // Returning null lets other handlers try, or the load fails as normal.
            return null;
        }

        /// <summary>
        /// Resolve the W3U UI folder from registry hints, then common fall-back locations.
        /// Newest versions are probed first. The folder must contain the supplement assembly.
        /// </summary>
        public static string ResolveW3uBinFolder(out List<string> probedPaths)
        {
            probedPaths = new List<string>();
            // The case-insensitive set drops duplicate folders, so a registry BinPath that matches
            // a fixed folder is probed only once.
            var probes = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            var candidates = new List<string>();

            // Registry hints
            try
            {
                using (var platformKey = Registry.CurrentUser.OpenSubKey(RegistryRoot))
                {
                    if (platformKey != null)
                    {
                        foreach (var versionName in platformKey.GetSubKeyNames())
                        {
                            using (var versionKey = platformKey.OpenSubKey(versionName))
                            {
                                if (versionKey == null) continue;
                                var dir = versionKey.GetValue("BinPath") as string;
                                if (string.IsNullOrWhiteSpace(dir)) continue;
                                // Registry folders are not checked for existence here; the file
                                // checks below reject missing ones. They are probed in registry
                                // key order, ahead of every fixed folder.
                                if (probes.Add(dir)) candidates.Add(dir);
                            }
                        }
                    }
                }
            }
            catch { }

            // Common fall-back locations across EPLAN versions (run-machine-scoped).
            var roots = new[]
            {
                @"C:\Program Files\EPLAN\Platform\2.9\bin",
                @"C:\Program Files\EPLAN\Platform\2.9",
                @"C:\Program Files\EPLAN\Platform\2.9\wizards\w3u\Bin",
                @"C:\Program Files\EPLAN\Platform\2.8\bin",
                @"C:\Program Files\EPLAN\Platform\2.8",
                @"C:\Program Files\EPLAN\Platform\2.7\bin",
                @"C:\Program Files\EPLAN\Platform\2.7",
                @"C:\Program Files\EPLAN\Platform\2.6\bin",
                @"C:\Program Files\EPLAN\Platform\2.6",
                @"C:\Program Files\EPLAN\Platform\2.5\bin",
                @"C:\Program Files\EPLAN\Platform\2.5",
            };

            foreach (var root in roots)
            {
                if (!Directory.Exists(root)) continue;
                // Fixed folders are kept only if they exist, and they are probed in the order
                // listed.
                if (probes.Add(root)) candidates.Add(root);
            }

            var folder = string.Empty;
            foreach (var candidate in candidates)
            {
                // Every candidate checked is recorded, up to and including the one that matches,
                // so callers can report where the search looked.
                probedPaths.Add(candidate);

                var supplementDll = Path.Combine(candidate, "Eplan.EplApi.W3U.OpenAction.Q7.Supp7.dll");
                var baseDll = Path.Combine(candidate, "Eplan.EplApi.Base7.dll");
                // A folder matches only if both assemblies are present, and the first match wins.
                if (File.Exists(supplementDll) && File.Exists(baseDll))
                {
                    folder = candidate;
                    break;
                }
            }

            // Returns an empty string when no candidate holds both files.
            return folder;
        }

        // ---- bind preference persistence ----

        private class Preference
        {
            public string Version { get; set; }
            public bool DontAsk { get; set; }
        }

        /// <summary>
        /// Each read creates the Config folder if it is missing, so File.Exists and WriteAllText
        /// always have a folder to work in.
        /// </summary>
        private static string PrefPath
        {
            get
            {
                var dir = System.IO.Path.Combine(Infrastructure.AppData.RootPath, "Config");
                System.IO.Directory.CreateDirectory(dir);
                return System.IO.Path.Combine(dir, "BindPreference.json");
            }
        }

        /// <summary>
        /// Load saved preference and try to resolve it to a still-installed BinPath.
        /// Returns null if no preference is saved or the saved version is no longer installed.
        /// </summary>
        public static EplanInstall LoadPreference()
        {
            var installs = GetInstalled();
            // With no installs the saved file is not read at all.
            if (installs.Count == 0) return null;

            try
            {
                if (File.Exists(PrefPath))
                {
                    var json = File.ReadAllText(PrefPath);
                    var pref = JsonConvert.DeserializeObject<Preference>(json);
                    // A saved choice counts only when DontAsk was true and the version is still
                    // installed; the match is exact and case-sensitive.
                    if (pref != null && pref.DontAsk && !string.IsNullOrEmpty(pref.Version))
                    {
                        var found = installs.FirstOrDefault(p => p.Version == pref.Version);
                        if (found != null) return found;
                    }
                }
            }
            catch { }

            // No preference: return the single install if only one exists; otherwise null → show picker.
            return installs.Count == 1 ? installs[0] : null;
        }

        /// <summary>Save the user's install choice for future silent loads.</summary>
        public static void SavePreference(string version, bool dontAsk)
        {
            try
            {
                // The version is not checked against the installs; LoadPreference later ignores
                // one that is no longer present.
                var pref = new Preference { Version = version, DontAsk = dontAsk };
                // Overwrites any earlier choice, and write errors are dropped, so the next load
                // just behaves as if nothing was saved.
                File.WriteAllText(PrefPath, JsonConvert.SerializeObject(pref));
            }
            catch { }
        }
    }
}
