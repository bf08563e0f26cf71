/*
 * Where the variable pages find the open project. CurrentFormProject is the FormProject registered
 * in the project container; Current is that project's variables as a group, or null with no
 * project.
 */
using Form.Model;
using StyletIoC;

namespace Form.Page.Variables
{
    public static class GlobalVariableHelper
    {
        public static FormProject CurrentFormProject
        {
            get => ProjectContainer.Current.Get<FormProject>();
            set => ProjectContainer.Current.RegisterSingleton(value);
        }

        public static GlobalVariableGroup Current =>
            CurrentFormProject is FormProject p ? new GlobalVariableGroup { Variables = p.GlobalVariables } : null;
    }
}
