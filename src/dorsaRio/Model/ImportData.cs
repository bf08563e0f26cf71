/*
 * One component row read from an import workbook: structure name, parts name, description,
 * function category and the page it is meant for. End marks the last row of a merged structure.
 */
namespace dorsaRio.Model
{
    public class ImportData
    {
        public string ComponentName { get; set; }
        public string PartsName { get; set; }
        public string Desc { get; set; }
        public string FunctionCategory { get; set; }
        public string Page { get; set; }
        public bool End { get; set; }
    }
}
