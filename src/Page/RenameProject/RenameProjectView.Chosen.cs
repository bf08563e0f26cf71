/*
 * The rename form as the main window's rename command opens it: started with the new name, the
 * macro root and the cover (cht) root, shown with ShowDialog. OK ends the dialog with true and
 * keeps the choices; a template or working folder left blank is null, so the caller keeps its own.
 * The name in the box, ending in .ckt, is the chosen name (a blank box keeps the name given), and
 * a chosen working folder gives the new project file in it (the chosen name, in that folder).
 */
using System;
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
                ChosenName = string.IsNullOrWhiteSpace(newName) ? name : CktName(newName);
                // The box holds the chosen template file; the project keeps the template's name.
                ChosenTemplateName = string.IsNullOrWhiteSpace(template) ? null : Path.GetFileNameWithoutExtension(template.Trim());
                ChosenWorkingDir = string.IsNullOrWhiteSpace(path) ? null : Path.Combine(path.Trim(), ChosenName);
                ChosenMacroRootPath = newMacroRoot;
                ChosenChtRootPath = newChtRoot;
                DialogResult = true;
                return true;
            };
        }

        /// <summary>A project name as the project keeps it: trimmed and ending in .ckt once ('Line2' and 'Line2.ckt' give 'Line2.ckt').</summary>
        public static string CktName(string name)
        {
            name = name.Trim();
            return name.EndsWith(".ckt", StringComparison.OrdinalIgnoreCase) ? name : name + ".ckt";
        }

        public string ChosenName { get; private set; }

        public string ChosenTemplateName { get; private set; }

        public string ChosenWorkingDir { get; private set; }

        public string ChosenMacroRootPath { get; private set; }

        public string ChosenChtRootPath { get; private set; }
    }
}
