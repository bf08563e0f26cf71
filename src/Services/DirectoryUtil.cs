/*
 * Folder creation that remembers the folders it has made, so repeated saves do not touch the disk
 * again until ClearCache.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

namespace Form.Services
{
    public static class DirectoryUtil
    {
        private static readonly ConcurrentDictionary<string, bool> Created =
            new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public static void ClearCache() => Created.Clear();

        /// <summary>Creates path and its parents; throws for a blank path like Directory.CreateDirectory.</summary>
        public static void CreateDirectory(string path)
        {
            if (path != null && Created.ContainsKey(path)) return;
            Directory.CreateDirectory(path);
            Created[path] = true;
        }
    }
}
