/*
 * A small window shown while a project loads. Its button hands control back at once: it runs the
 * caller's callback and closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Form.Page.LoadingProjectDialog
{
    public class LoadProjectDialog : Window
    {
        public LoadProjectDialog(Action callback)
        {
            Title = "加载工程";
            Width = 260;
            Height = 120;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;
            var button = new Button { Content = "继续", Width = 80, Margin = new Thickness(0, 8, 0, 0) };
            button.Click += (s, e) =>
            {
                callback?.Invoke();
                Close();
            };
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = "正在加载工程…", HorizontalAlignment = HorizontalAlignment.Center });
            panel.Children.Add(button);
            Content = panel;
        }
    }
}
