/*
 * The program's log: each line, stamped with time and level, is appended to a daily file under the
 * per-user data folder (AppData.RootPath\logs\yyyyMMdd.log). A failure to write is ignored, so
 * logging never stops the work it reports on.
 */
using System;
using System.IO;

namespace Form
{
    public static class AppLog
    {
        private static readonly object Sync = new object();

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Warn(string message)
        {
            Write("WARN", message);
        }

        public static void Error(string message, Exception ex = null)
        {
            Write("ERROR", ex == null ? message : message + Environment.NewLine + ex);
        }

        private static void Write(string level, string message)
        {
            try
            {
                string folder = Path.Combine(Infrastructure.AppData.RootPath, "logs");
                lock (Sync)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, $"{DateTime.Now:yyyyMMdd}.log"),
                        $"{DateTime.Now:HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
                }
            }
            catch
            {
            }
        }
    }
}
