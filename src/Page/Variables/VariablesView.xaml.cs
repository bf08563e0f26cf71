/*
 * The variables page (加载变量): the project's global variables with search, and the commands of
 * the main view model that act on them.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Form.Model;
using Form.Page.MainMenu;

namespace Form.Page.Variables
{
    public partial class VariablesView : UserControl
    {
        public VariablesView()
        {
            InitializeComponent();
        }

        private void DeleteSelected_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as MainMenuViewModel)?.DeleteGlobalVariablesBulk(GrdVars.SelectedItems.OfType<GlobalVariable>().ToList());
        }
    }
}
