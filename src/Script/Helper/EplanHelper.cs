/*
 * Helper for the dialogs shown next to EPLAN. FolderBrowserDialog asks for one folder and returns
 * it as a one-entry array, or an empty array when the user cancels.
 */
using System;
using System.Windows.Forms;

namespace Form.Script.Helper
{
    public class EplanHelper
    {
        public static EplanHelper Instance { get; } = new EplanHelper();

        public string[] FolderBrowserDialog(string description)
        {
            using (var dialog = new FolderBrowserDialog { Description = description })
            {
                return dialog.ShowDialog() == DialogResult.OK ? new[] { dialog.SelectedPath } : Array.Empty<string>();
            }
        }
    }
}
