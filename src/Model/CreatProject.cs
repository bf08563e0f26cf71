/*
 * Carries the name, template and path for a new project, passed as an EPLAN ActionCallingContext.
 */
using Eplan.EplApi.ApplicationFramework;

namespace Form.Model
{

    public class CreatProject : ActionCallingContext
    {
        public string Name { get; set; }

        public string Template { get; set; }

        public string Path { get; set; }

        public CreatProject()
        {
        }

        /// <summary>A project can be created once the EPLAN install is bound.</summary>
        public bool Creat() => !string.IsNullOrEmpty(Form.Config.EplBinding.BoundBinPath);
    }
}
