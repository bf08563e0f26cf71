/*
 * Copies a macro (declaration) file to a new place; an existing target is never overwritten.
 */
using System.IO;

namespace Form.Services
{
    public static class Exportfile
    {
        public static void DeclarationFile(string sourcePath, string targetPath) => File.Copy(sourcePath, targetPath, false);
    }
}
