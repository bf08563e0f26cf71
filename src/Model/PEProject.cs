/*
 * Creates the EPLAN project of a new design project: the project file is made from the chosen
 * template in the save folder, named after the template, and opened.
 */
using System.IO;
using Eplan.EplApi.DataModel;

namespace Form.Model
{
    public static class PEProject
    {
        public static Project GetNewProject(string template, string folder)
        {
            string path = Path.Combine(folder, Path.GetFileNameWithoutExtension(template) + ".elk");
            return new ProjectManager().CreateProject(path, template);
        }
    }
}
