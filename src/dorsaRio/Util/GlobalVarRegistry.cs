/*
 * Resolves which global variable a stored control snapshot is bound to.
 */
using Form.Model;

namespace dorsaRio.Util
{
    public static class GlobalVarRegistry
    {
        /// <summary>The trimmed bound variable name, or null when the snapshot is unbound.</summary>
        public static string DefinitionNameOf(SaveControlValue stored)
        {
            string name = stored?.BoundGlobalVar?.Trim();
            return string.IsNullOrEmpty(name) ? null : name;
        }
    }
}
