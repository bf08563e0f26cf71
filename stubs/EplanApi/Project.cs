// Stand-in for the EPLAN host's project object (Eplan.EplApi.DataModel.Project): a plain stand-in
// that records the project file it stands for.
namespace Eplan.EplApi.DataModel
{
    public class Project
    {
        public string ProjectLinkFilePath { get; set; }

        /// <summary>Closes the project in the host; the stand-in has nothing to release.</summary>
        public void Close() { }
    }
}
