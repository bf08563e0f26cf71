/*
 * Writes a chart root afresh: the "cht" folder under the root and its root chart (root.cht).
 */
using Form.Model;
using System.IO;

namespace MenuApp.GlobalVariables
{
    public static class CreateCht
    {
        public class Result
        {
            public bool Success { get; set; }
        }

        /// <summary>
        /// Creates root\cht and an empty root\cht\root.cht in it; an existing root chart is kept.
        /// The configuration names no chart content yet, so every root starts the same.
        /// </summary>
        public static Result ExportAll(string root, ConfigFile config)
        {
            string rootChart = Path.Combine(root, "cht", "root.cht");
            if (!File.Exists(rootChart)) Chart.New(true, rootChart);
            return new Result { Success = File.Exists(rootChart) };
        }
    }
}
