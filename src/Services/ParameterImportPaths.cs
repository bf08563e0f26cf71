/*
 * Where the parameter file handed to EPLAN starts from: the baseline shipped beside the program.
 */
using System;
using System.IO;

namespace Form.Services
{
    public static class ParameterImportPaths
    {
        /// <summary>The baseline parameter file; it need not exist (the text then starts empty).</summary>
        public static string BaselineFile => Path.Combine(AppContext.BaseDirectory, "Parameter", "parameters.txt");
    }
}
