/*
 * Reaches elements of the open windows from other views. TxtConnectedVersion is the main window's
 * text of the EPLAN version the program is connected to.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Form.Manager
{
    public static class ViewManager
    {
        public static TextBlock TxtConnectedVersion =>
            Application.Current.Windows.OfType<Window>()
                .Select(w => w.FindName("TxtConnectedVersion"))
                .OfType<TextBlock>().FirstOrDefault();
    }
}
