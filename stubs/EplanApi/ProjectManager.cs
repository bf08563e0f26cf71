// Stand-in for the EPLAN host's project manager (Eplan.EplApi.DataModel.ProjectManager): opening a
// project gives a Project that records its file.
namespace Eplan.EplApi.DataModel
{
    public class ProjectManager
    {
        public Project OpenProject(string projectLinkFilePath) => new Project { ProjectLinkFilePath = projectLinkFilePath };

        /// <summary>Creates the project file from the template (here: a copy of it) and opens it.</summary>
        public Project CreateProject(string projectLinkFilePath, string templateFilePath)
        {
            System.IO.File.Copy(templateFilePath, projectLinkFilePath, true);
            return OpenProject(projectLinkFilePath);
        }
    }
}
