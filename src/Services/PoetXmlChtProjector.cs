/*
 * Brings the chart root named by the loaded configuration (config.xml) onto the disk: a rooted
 * chart root without its root chart gets one.
 */
using System.IO;

namespace Form.Services
{
    public static class PoetXmlChtProjector
    {
        public static void EnsureRenderedFromXml()
        {
            string root = PreferencesProvider.GetOrDefault().ChtRootPath;
            if (string.IsNullOrWhiteSpace(root) || !Path.IsPathRooted(root)) return;
            if (!File.Exists(Path.Combine(root, "cht", "root.cht"))) MenuApp.GlobalVariables.CreateCht.ExportAll(root, null);
        }
    }
}
