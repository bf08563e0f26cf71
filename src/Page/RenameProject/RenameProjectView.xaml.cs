/*
 * Borderless form for a new project's name, template file, save folder, macro root and cover
 * folder. The constructor fills the boxes with starting values, and each Browse button replaces
 * one box's text from a file or folder picker. Confrim passes the five current texts to the
 * caller's callback in that order. The window closes only when the callback returns true, so the
 * caller does the validation and can keep the form open with the user's edits intact.
 */
using Form.Config;
using Form.Script.Helper;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

namespace Form.Page.RenameProject
{
    /// <summary>
    /// RenameProjectView.xaml 的交互逻辑
    /// </summary>
    public partial class RenameProjectView : Window
    {
        /// <summary>
        /// Takes name, template, save path, macro root and cover root, in that order, and returns
        /// whether the window may close.
        /// </summary>
        Func<string, string, string, string, string, bool> Callback;

        public RenameProjectView(string name, string template, string path, string macroRoot, string chtRoot, 
            Func<string, string, string, string, string, bool> callback)
        {
            InitializeComponent();
            this.TxtName.Text = name;
            this.TxtTemplate.Text = template;
            this.TxtSavePath.Text = path;
            this.TxtMacroRoot.Text = macroRoot;
            this.TxtChtRoot.Text = chtRoot;

            this.Callback = callback;
        }

        private void SelectTemplatePath(object sender, RoutedEventArgs e)
        {
            // This is a Windows Forms dialog, hence the comparison with
            // System.Windows.Forms.DialogResult.OK. The initial directory is relative to the
            // process working directory, and only .elk files are offered.
            OpenFileDialog openFileDialog = new OpenFileDialog() 
            {
                InitialDirectory = @".\", 
                Filter = "模板文件(*.elk)|*.elk",  
                Multiselect = false,  
                Title = "选择模板"  
            };
            // Cancelling the picker leaves the template text unchanged.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.TxtTemplate.Text = openFileDialog.FileName;
            }
        }

        private void SelectSavePath(object sender, RoutedEventArgs e)
        {
            string[] folders = EplanHelper.Instance.FolderBrowserDialog("请选择项目文件夹");
            // The result is an array and only its first entry is used; a null, empty or blank
            // result keeps the current save path.
            if (folders == null || folders.Length == 0 || string.IsNullOrWhiteSpace(folders[0])) return;
            this.TxtSavePath.Text = folders[0];
        }

        private void SelectMacroRoot(object sender, RoutedEventArgs e)
        {
            string[] folders = EplanHelper.Instance.FolderBrowserDialog("请选择立项根目录");
            // Same guard as the save path: a cancelled or blank pick keeps the existing macro
            // root.
            if (folders == null || folders.Length == 0 || string.IsNullOrWhiteSpace(folders[0])) return;
            this.TxtMacroRoot.Text = folders[0];
        }

        private void SelectChtRoot(object sender, RoutedEventArgs e)
        {
            string[] folders = EplanHelper.Instance.FolderBrowserDialog("请选择封面目录");
            // Same guard again: a cancelled or blank pick keeps the existing cover folder.
            if (folders == null || folders.Length == 0 || string.IsNullOrWhiteSpace(folders[0])) return;
            this.TxtChtRoot.Text = folders[0];
        }

        private void Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Confrim(object sender, RoutedEventArgs e)
        {
            // The texts are passed exactly as typed, with no trimming or checks here; a false
            // return keeps the window open.
            if (this.Callback(this.TxtName.Text, this.TxtTemplate.Text, this.TxtSavePath.Text, this.TxtMacroRoot.Text, this.TxtChtRoot.Text))
            {
                this.Close();
            }
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            // Closes without calling the callback, so any edits are discarded.
            this.Close();
        }
    }
}
