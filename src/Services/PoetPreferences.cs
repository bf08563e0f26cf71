/*
 * Loads the preferences that follow from a configuration into PreferencesProvider.
 */
using Form.Model;

namespace Form.Services
{
    public static class PoetPreferences
    {
        public static void Load(ConfigFile config) =>
            PreferencesProvider.Set(new Preferences { ChtRootPath = config?.ChtRootPath });
    }
}
