/*
 * Files that ship with the program.
 */
using System;
using System.IO;

namespace Form
{
    public static class Resource
    {
        /// <summary>The default skin: a resource dictionary file beside the program.</summary>
        public static string QssPath => Path.Combine(AppContext.BaseDirectory, "Resource", "Style", "Default.xaml");
    }
}
