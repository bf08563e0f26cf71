// Stand-in for the EPLAN host's project manager (Eplan.EplApi.DataModel.ProjectManager): opening a
// project gives a Project that records its file.
namespace Eplan.EplApi.DataModel
{
    public class ProjectManager
    {
        public Project OpenProject(string projectLinkFilePath) => new Project { ProjectLinkFilePath = projectLinkFilePath };
    }
}
