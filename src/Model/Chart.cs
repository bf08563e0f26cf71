/*
 * The chart (.cht) file kept with a project: a four-part row (component name) and a three-part
 * row (parts name) for each charted sheet, keyed on the sheet's stable No and carrying its page
 * sequence and page number, plus the positions bound to PLC numbers. Stored as JSON.
 */
using dorsaRio.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Form.Model
{
    public partial class Chart
    {
        /// <summary>
        /// The file this chart was read from or is kept in; null when the file could not be read
        /// as a chart.
        /// </summary>
        [JsonIgnore]
        public string Path { get; private set; }

        /// <summary>The project file the rows were last synced with.</summary>
        public string Project { get; set; }

        public List<Row> FourParts { get; set; } = new List<Row>();

        public List<Row> ThreeParts { get; set; } = new List<Row>();

        /// <summary>PLC number -> bound position (1-based).</summary>
        public Dictionary<string, int> DDPositions { get; set; } = new Dictionary<string, int>();

        public class Row
        {
            public int SheetNo { get; set; } // 图纸固有序号（Sheet.No）
            public string PageSeq { get; set; } // 页序
            public string PageNo { get; set; } // 页号（Sheet.SheetNo）
            public string Name { get; set; }
        }

        /// <summary>
        /// Reads the chart at path. A missing or unreadable file gives an empty chart whose Path is
        /// null, so callers can tell it apart and start a new one.
        /// </summary>
        public static Chart Load(string path)
        {
            try
            {
                Chart chart = JsonConvert.DeserializeObject<Chart>(File.ReadAllText(path));
                if (chart != null)
                {
                    chart.Path = path;
                    chart.FourParts ??= new List<Row>();
                    chart.ThreeParts ??= new List<Row>();
                    chart.DDPositions ??= new Dictionary<string, int>();
                    return chart;
                }
            }
            catch (Exception)
            {
            }
            return new Chart();
        }

        /// <summary>An empty chart kept at path; with write it is stored there at once.</summary>
        public static Chart New(bool write, string path)
        {
            var chart = new Chart { Path = path };
            if (write) chart.Write(path);
            return chart;
        }

        /// <summary>
        /// Adds a row for each imported component and parts name the chart does not hold yet, and
        /// writes the chart to path. A new row names its sheet by the title it shows and is tied
        /// to that sheet on the next sync. Rows without a component name, such as a marker saying
        /// why the chart was saved, add nothing.
        /// </summary>
        public void Save(string path, List<ImportData> importRows)
        {
            foreach (ImportData data in importRows ?? new List<ImportData>())
            {
                if (string.IsNullOrWhiteSpace(data?.ComponentName)) continue;
                AddRow(FourParts, data.ComponentName);
                AddRow(ThreeParts, data.PartsName);
            }
            Write(path);
        }

        /// <summary>
        /// Makes the rows follow the sheets and writes the chart: rows of a sheet that is gone are
        /// dropped, the others take their sheet's page sequence and page number and the sheets'
        /// order. A batch creation also gives every sheet without rows a row of its own.
        /// </summary>
        public void SyncWithSheets(List<Sheet> sheets, bool isBatch, string projectPath)
        {
            List<Sheet> list = (sheets ?? new List<Sheet>()).Where(s => s != null).ToList();
            Follow(FourParts, list, s => s.FourPartNames, isBatch);
            Follow(ThreeParts, list, s => s.ThreePartNames, isBatch);
            foreach (Sheet sheet in list) sheet.ChartView = FourParts.FirstOrDefault(r => r.SheetNo == sheet.No);
            Project = projectPath;
            Write(Path);
        }

        /// <summary>
        /// Binds each PLC number to the position marked for it in the chart at path; numbers without
        /// a mark take the positions after the highest bound one, in the order given. Numbers not
        /// given are unbound.
        /// </summary>
        public void BindMarkedDDPositions(string path, List<string> plcNames)
        {
            Dictionary<string, int> marked = Load(path).DDPositions;
            var bound = new Dictionary<string, int>();
            foreach (string name in plcNames ?? new List<string>())
            {
                if (name != null && marked.TryGetValue(name, out int position)) bound[name] = position;
            }
            int next = bound.Values.DefaultIfEmpty(0).Max();
            foreach (string name in plcNames ?? new List<string>())
            {
                if (name != null && !bound.ContainsKey(name)) bound[name] = ++next;
            }
            DDPositions = bound;
        }

        private static void AddRow(List<Row> rows, string name)
        {
            if (string.IsNullOrWhiteSpace(name) || rows.Any(r => r.Name == name)) return;
            rows.Add(new Row { Name = name });
        }

        private static void Follow(List<Row> rows, List<Sheet> sheets, Func<Sheet, string[]> titles, bool isBatch)
        {
            // Sheet numbers start at 1, so 0 marks a row not tied to a sheet yet.
            foreach (Row row in rows.Where(r => r.SheetNo == 0))
                row.SheetNo = sheets.FirstOrDefault(s => titles(s)?.FirstOrDefault() == row.Name)?.No ?? 0;
            rows.RemoveAll(r => sheets.All(s => s.No != r.SheetNo));
            if (isBatch)
                rows.AddRange(sheets.Where(s => rows.All(r => r.SheetNo != s.No))
                    .Select(s => new Row { SheetNo = s.No, Name = titles(s)?.FirstOrDefault() }).ToList());
            foreach (Row row in rows)
            {
                Sheet sheet = sheets.First(s => s.No == row.SheetNo);
                row.PageSeq = sheet.PageSeq;
                row.PageNo = sheet.SheetNo;
            }
            // OrderBy is stable, so the rows of one sheet keep their order.
            List<Row> sorted = rows.OrderBy(r => sheets.FindIndex(s => s.No == r.SheetNo)).ToList();
            rows.Clear();
            rows.AddRange(sorted);
        }

        private void Write(string path)
        {
            string folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
            Path = path;
        }
    }
}
