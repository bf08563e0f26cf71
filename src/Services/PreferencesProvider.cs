/*
 * The preferences the program runs with: those loaded with the configuration (PoetPreferences), or
 * defaults before any is loaded.
 */
using System;

namespace Form.Services
{
    public class Preferences
    {
        /// <summary>The chart root the loaded configuration names.</summary>
        public string ChtRootPath { get; set; }

        /// <summary>Workers for parallel file work: half the processors, at least one.</summary>
        public int HalfCpuWorkerCount => Math.Max(1, Environment.ProcessorCount / 2);
    }

    public static class PreferencesProvider
    {
        private static Preferences current;

        public static Preferences GetOrDefault() => current ?? new Preferences();

        internal static void Set(Preferences preferences) => current = preferences;
    }
}
