/*
 * Pushes a short notice to the user without holding up the caller: the box is queued on the UI
 * dispatcher and the returned task completes when the user has closed it.
 */
using System.Threading.Tasks;
using System.Windows;

namespace Form
{
    public static class Message
    {
        public static Task PushAsync(string message)
        {
            return Application.Current.Dispatcher.InvokeAsync(() =>
                MessageBox.Show(message, "提示", MessageBoxButton.OK)).Task;
        }
    }
}
