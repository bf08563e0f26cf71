/*
 * The rename form as the main window's rename command opens it: started with the new name, the
 * macro root and the cover (cht) root, shown with ShowDialog. OK ends the dialog with true and
 * keeps the choices; a template or working folder left blank is null, so the caller keeps its own.
 * A chosen working folder gives the new project file in it (the new name given, in that folder).
 */
using System.IO;

namespace Form.Page.RenameProject
{
    public partial class RenameProjectView
    {
        public RenameProjectView(string name, string macroRoot, string chtRoot)
            : this(name, "", "", macroRoot, chtRoot, null)
        {
            Callback = (newName, template, path, newMacroRoot, newChtRoot) =>
            {
                // The box holds the chosen template file; the project keeps the template's name.
                ChosenTemplateName = string.IsNullOrWhiteSpace(template) ? null : Path.GetFileNameWithoutExtension(template.Trim());
                ChosenWorkingDir = string.IsNullOrWhiteSpace(path) ? null : Path.Combine(path.Trim(), name);
                ChosenMacroRootPath = newMacroRoot;
                ChosenChtRootPath = newChtRoot;
                DialogResult = true;
                return true;
            };
        }

        public string ChosenTemplateName { get; private set; }

        public string ChosenWorkingDir { get; private set; }

        public string ChosenMacroRootPath { get; private set; }

        public string ChosenChtRootPath { get; private set; }
    }
}
