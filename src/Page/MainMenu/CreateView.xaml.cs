/*
 * The start page (创建机柜): create, open or load a project.
 */
using System.Windows.Controls;

namespace Form.Page.MainMenu
{
    public partial class CreateView : UserControl
    {
        public CreateView()
        {
            InitializeComponent();
        }
    }
}
