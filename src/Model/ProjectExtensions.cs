/*
 * Saving a project's variable table. SaveVars can hand the variables over to the project the main
 * window still holds (oldStructure), writes the project file and can confirm with a message.
 */
using System;

namespace Form.Model
{
    public static class ProjectExtensions
    {
        /// <param name="oldStructure">主界面持有的工程；与 project 不是同一对象时，autoSaveSync 把变量表同步过去。</param>
        /// <param name="toast">保存后提示。</param>
        public static void SaveVars(this FormProject project, FormProject oldStructure, bool autoSaveSync, bool toast)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (autoSaveSync && oldStructure != null && !ReferenceEquals(oldStructure, project))
                oldStructure.GlobalVariables = project.GlobalVariables;
            project.Save(project.Path);
            if (toast)
                System.Windows.MessageBox.Show("变量已保存", "变量管理器");
        }
    }
}
