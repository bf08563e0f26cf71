/*
 * The page that creates a project: it opens the new-project dialog and hands its result to the
 * main view model's CreateFile (name, save folder, template, EPLAN project).
 */
using System.Windows;
using System.Windows.Controls;
using Form.Page.AddProject;
using Form.Page.MainMenu;

namespace Form.Page.CreateSave
{
    public partial class CreateSaveView : UserControl
    {
        public CreateSaveView()
        {
            InitializeComponent();
        }

        private void NewProject_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is MainMenuViewModel vm)) return;
            new AddProjectView((name, template, save, project) => vm.CreateFile(name, save, template, project))
            {
                Owner = Window.GetWindow(this)
            }.ShowDialog();
        }
    }
}
