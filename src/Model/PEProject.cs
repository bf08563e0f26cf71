/*
 * Creates the EPLAN project of a new design project: the project file is made from the chosen
 * template in the save folder, named after the new project, and opened.
 */
using System.IO;
using Eplan.EplApi.DataModel;

namespace Form.Model
{
    public static class PEProject
    {
        public static Project GetNewProject(string template, string folder, string name)
        {
            string path = Path.Combine(folder, name + ".elk");
            return new ProjectManager().CreateProject(path, template);
        }
    }
}
