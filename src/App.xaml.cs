/*
 * The program's entry: the EPLAN install is chosen (the remembered one, else through the version
 * dialog) and bound, then the main window opens with its view model, the configuration and the
 * design tree loaded and the start page shown.
 */
using System.IO;
using System.Windows;
using dorsaRio.Model;
using Form.Config;
using Form.Page.MainMenu;
using Form.Page.Start;
using Form.Services;
using Newtonsoft.Json;

namespace Form
{
    public partial class App : Application
    {
        public static MainMenuViewModel MainViewModel { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            EplBinding.EplanInstall install = EplBinding.LoadPreference();
            if (install == null)
            {
                var picker = new VersionSelectView(EplBinding.GetInstalled());
                if (picker.ShowDialog() != true)
                {
                    Shutdown();
                    return;
                }
                install = picker.Selected;
                EplBinding.SavePreference(install.Version, picker.ChkRemember.IsChecked == true);
            }
            if (!EplBinding.Bind(install.BinPath))
            {
                HandyControl.Controls.MessageBox.Error("无法加载 EPLAN：" + install.BinPath, "EPLAN");
                Shutdown();
                return;
            }

            MainViewModel = new MainMenuViewModel();
            var view = new MainMenuView { DataContext = MainViewModel };
            MainViewModel.SView = view;
            MainWindow = view;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            view.Show();
            MainViewModel.LoadConfigFile();
            if (File.Exists(ReferencePaths.TemplatesSource))
                MainViewModel.TemplateRoot = JsonConvert.DeserializeObject<TemplateRootModel>(File.ReadAllText(ReferencePaths.TemplatesSource));
            MainViewModel.Bind(ReflectionHelper.CreateInstance(MainViewModel.Tab, "Form.Page"));
        }
    }
}
