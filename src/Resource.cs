/*
 * Files that ship with the program.
 */
using System;
using System.IO;

namespace Form
{
    public static class Resource
    {
        /// <summary>The default skin.</summary>
        public static string QssPath => Path.Combine(AppContext.BaseDirectory, "Resource", "Style", "Default.qss");
    }
}
