/*
 * Creates pages and view models by type. A page is named as the side menu names it: the name
 * "Abc" under the namespace "Form.Page" is the view Form.Page.Abc.AbcView of this program, the same
 * layout the menu view uses.
 */
using System;
using System.Reflection;

namespace Form
{
    public static class ReflectionHelper
    {
        /// <summary>Pages the side menu names in words rather than by their folder.</summary>
        private static readonly System.Collections.Generic.Dictionary<string, Type> Named = new System.Collections.Generic.Dictionary<string, Type>
        {
            ["创建机柜"] = typeof(Form.Page.MainMenu.CreateView),
            ["加载变量"] = typeof(Form.Page.Variables.VariablesView),
        };

        public static object CreateInstance(string name, string nameSpace)
        {
            if (Named.TryGetValue(name, out Type named)) return Activator.CreateInstance(named);
            // throwOnError: a page name without a view is a slip in the menu and is reported as
            // such.
            Type type = Assembly.GetExecutingAssembly().GetType($"{nameSpace}.{name}.{name}View", true);
            return Activator.CreateInstance(type);
        }

        public static object CreateInstance(Type type, object[] args)
        {
            return Activator.CreateInstance(type, args);
        }

        public static T CreateInstance<T>()
        {
            return Activator.CreateInstance<T>();
        }
    }
}
