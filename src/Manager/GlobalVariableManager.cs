/*
 * Checks new variable names against the variables of the open project. Names compare ignoring
 * case, as the project's variable name map does.
 */
using System;
using System.Linq;
using Form.Page.Variables;

namespace Form.Manager
{
    public interface IGlobalVariableManager
    {
        /// <summary>
        /// True when no variable other than the one now named currentName (null when adding) is
        /// named name.
        /// </summary>
        bool IsCheckNameUnique(string name, string currentName);
    }

    public class GlobalVariableManager : IGlobalVariableManager
    {
        public static GlobalVariableManager Instance { get; } = new GlobalVariableManager();

        public bool IsCheckNameUnique(string name, string currentName)
        {
            if (currentName != null && string.Equals(name, currentName, StringComparison.OrdinalIgnoreCase)) return true;
            var vars = GlobalVariableHelper.Current?.Variables;
            return vars == null || !vars.Any(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
