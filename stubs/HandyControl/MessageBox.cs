// Stand-in for HandyControl's MessageBox (HandyControl is not served here): the calls the
// program makes, shown through WPF's own message box.
using System.Windows;

namespace HandyControl.Controls
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption = "",
            MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
        {
            return System.Windows.MessageBox.Show(messageBoxText, caption, button, icon);
        }

        public static MessageBoxResult Warning(string messageBoxText, string caption = "")
        {
            return Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static MessageBoxResult Error(string messageBoxText, string caption = "")
        {
            return Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
