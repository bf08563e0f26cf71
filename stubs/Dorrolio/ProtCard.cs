/*
 * Stands in for the label printer's card driver (Dorrolio.ProtCard). There is no printer here:
 * each command is appended as one line to a log file and the send completes at once.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Dorrolio
{
    public static class ProtCard
    {
        private static readonly object Gate = new object();

        /// <summary>The file the commands are written to.</summary>
        public static string LogPath { get; set; } = Path.Combine(Path.GetTempPath(), "Dorrolio", "ProtCard.log");

        public static Task SendMessageAsync(string command)
        {
            lock (Gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
                File.AppendAllText(LogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\t{command}{Environment.NewLine}");
            }
            return Task.CompletedTask;
        }
    }
}
