/*
 * Dialog for creating a design project from a template file. It checks the name, template and save
 * folder, then runs project creation off the UI thread behind a loading overlay. It hands the new
 * EPLAN Project to the caller's callback only when both steps succeed.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Eplan.EplApi.DataModel;
using Form.Manager;
using Form.Model;
using WinForms = System.Windows.Forms;

namespace Form.Page.AddProject;

public partial class AddProjectView : Window
{
    private Action<string, string, string, Eplan.EplApi.DataModel.Project> Callback;

    public AddProjectView(Action<string, string, string, Eplan.EplApi.DataModel.Project> callback)
    {
        InitializeComponent();
        // The save folder starts from the configured auto-save path; the version text is copied
        // from the main view.
        TxtSavePath.Text = ConfigFile.Instance.GetValue("AutoSavePath");
        TxtConnectedVersion.Text = ViewManager.TxtConnectedVersion.Text;
        Callback = callback;
    }

    private void SelectTemplatePath(object sender, RoutedEventArgs e)
    {
        var dlg = new WinForms.OpenFileDialog
        {
            Title = "选择工程设计模板文件"
        };
        if (dlg.ShowDialog() == WinForms.DialogResult.OK)
            TxtTemplate.Text = dlg.FileName;
    }

    private void SelectSavePath(object sender, RoutedEventArgs e)
    {
        var dlg = new WinForms.FolderBrowserDialog
        {
            Description = "请选择工程设计的保存路径"
        };
        if (dlg.ShowDialog() == WinForms.DialogResult.OK)
            TxtSavePath.Text = dlg.SelectedPath;
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        DragMove();
    }

    private void Close(object sender, MouseButtonEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Checks run in the order name, template file, save folder. The first failing field gets focus
    /// and nothing is created.
    /// </summary>
    private async void Confrim(object sender, RoutedEventArgs e)
    {
        var name = TxtName.Text;
        var template = TxtTemplate.Text;
        var savePath = TxtSavePath.Text;

        if (string.IsNullOrEmpty(name))
        {
            TxtName.Focus();
            return;
        }

        if (!File.Exists(template))
        {
            TxtTemplate.Focus();
            return;
        }

        if (!Directory.Exists(savePath))
        {
            TxtSavePath.Focus();
            return;
        }

        var creatProject = new CreatProject();
        var created = false;

        LoadingOverlay.Visibility = Visibility.Visible;

        try
        {
            // Both calls run on a worker thread so the window stays responsive. GetNewProject runs
            // only if Creat returned true.
            var project = await Task.Run(() =>
            {
                created = creatProject.Creat();
                return created ? PEProject.GetNewProject(template, savePath, name) : null;
            });

            // If creation returns false or no project comes back, the dialog stays open without a
            // message.
            if (created && project != null)
            {
                Callback(name, template, savePath, project);
                Close();
            }
        }
        catch (Exception ex)
        {
            // Exceptions thrown on the worker thread surface here through await and are shown in
            // an error box.
            HandyControl.Controls.MessageBox.Error(ex.Message, "错误");
        }
        finally
        {
            // Runs on success, failure and exception alike, so the overlay never stays visible.
            LoadingOverlay.Visibility = Visibility.Collapsed;
        }
    }

    private void Cancel(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
