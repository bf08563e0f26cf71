/*
 * The settings page: chooses the design tree (a template root file) new projects are built from.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using dorsaRio.Model;
using Form.Page.MainMenu;
using Form.Services;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Form.Page.Setting
{
    public partial class SettingView : UserControl
    {
        public SettingView()
        {
            InitializeComponent();
        }

        private void ChooseTemplateRoot_Click(object sender, RoutedEventArgs e)
        {
            // The button does nothing unless the page's DataContext is the main view model.
            if (!(DataContext is MainMenuViewModel vm)) return;
            var dlg = new OpenFileDialog { Filter = "*.json|*.json" };
            if (dlg.ShowDialog() != true) return;
            // The file is read and parsed before it is copied. JSON that Json.NET cannot parse
            // throws here, so the stored copy is not replaced.
            vm.TemplateRoot = JsonConvert.DeserializeObject<TemplateRootModel>(File.ReadAllText(dlg.FileName));
            // The target folder is created first. The copy then overwrites any template root
            // chosen before.
            Directory.CreateDirectory(Path.GetDirectoryName(ReferencePaths.UserTemplatesSource));
            File.Copy(dlg.FileName, ReferencePaths.UserTemplatesSource, true);
        }
    }
}
