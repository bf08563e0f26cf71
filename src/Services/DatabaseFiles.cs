/*
 * How a macro (database) file is addressed: its full path, so two spellings of one file compare
 * equal.
 */
using System.IO;

namespace Form.Services
{
    public static class DatabaseFiles
    {
        public static string AccessDB(string path) => string.IsNullOrWhiteSpace(path) ? path : Path.GetFullPath(path);
    }
}
