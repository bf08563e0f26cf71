/*
 * Tests EplBinding with the per-user config folder redirected. AppDataFolder points
 * XDG_CONFIG_HOME at a new temporary folder for the lifetime of the AppData collection, then
 * restores the old value and deletes the folder. EplBindingTests receives that fixture so it can
 * find the preference file it writes. Both tests return at once on Windows, so they check only the
 * off-Windows path.
 */
using System;
using System.IO;
using Form.Config;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Form.Tests
{
    // Points the ApplicationData folder (XDG_CONFIG_HOME off Windows) at a temporary folder while
    // the classes that write under Infrastructure.AppData.RootPath run.
    public sealed class AppDataFolder : IDisposable
    {
        /// <summary>
        /// Captured when the fixture is built so Dispose can put back whatever value the process
        /// had before, including none.
        /// </summary>
        private readonly string _old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cfg-" + Guid.NewGuid().ToString("N"))).FullName;

        public AppDataFolder() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _old);
            Directory.Delete(Dir, true);
        }
    }

    [CollectionDefinition("AppData")]
    public class AppDataCollection : ICollectionFixture<AppDataFolder> { }

    [Collection("AppData")]
    public class EplBindingTests
    {
        private readonly AppDataFolder _appData;

        public EplBindingTests(AppDataFolder appData) => _appData = appData;

        [Fact]
        public void OffWindows_NoInstallsNoPreference_BindOfAMissingFolderFails()
        {
            if (OperatingSystem.IsWindows()) return;

            Assert.Empty(EplBinding.GetInstalled());
            Assert.Null(EplBinding.LoadPreference());
            Assert.False(EplBinding.Bind(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))));
        }

        [Fact]
        public void SavePreference_WritesVersionAndDontAsk()
        {
            if (OperatingSystem.IsWindows()) return;

            EplBinding.SavePreference("2.9", true);

            var json = JObject.Parse(File.ReadAllText(Path.Combine(_appData.Dir, "Form", "Config", "BindPreference.json")));
            Assert.Equal("2.9", (string)json["Version"]);
            Assert.True((bool)json["DontAsk"]);
        }
    }
}
