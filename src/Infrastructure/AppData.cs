/*
 * The per-user folder where the program keeps its settings and logs.
 */
using System;
using System.IO;

namespace Infrastructure
{
    public static class AppData
    {
        public static string RootPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Form");
    }
}
