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
        public static object CreateInstance(string name, string nameSpace)
        {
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
