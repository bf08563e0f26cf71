/*
 * Writes sheet records to an Excel workbook the user saves: one worksheet, no header row, column 1
 * the title (BiaoTou) and column 2 the placeholder (ZhanWei), the layout the point-configuration
 * import reads back.
 */
using System.Collections.Generic;
using System.IO;
using Form.Model;
using OfficeOpenXml;

namespace Form
{
    public static class ExcelExportHelper
    {
        /// <summary>
        /// Asks where to save, starting in folder with fileName and a filter named filterName, then
        /// writes records to worksheetName. Returns the path written, or null when cancelled.
        /// </summary>
        public static string ExportExcel(List<Sheet> records, string worksheetName, string folder, string fileName, string filterName)
        {
            var dlg = new System.Windows.Forms.SaveFileDialog
            {
                InitialDirectory = folder,
                FileName = fileName,
                Filter = $"{filterName}|*.xlsx",
                DefaultExt = "xlsx",
            };
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return null;

            if (File.Exists(dlg.FileName)) File.Delete(dlg.FileName);
            using (var package = new ExcelPackage(new FileInfo(dlg.FileName)))
            {
                var sheet = package.Workbook.Worksheets.Add(worksheetName);
                for (int i = 0; i < records.Count; i++)
                {
                    sheet.Cells[i + 1, 1].Value = records[i].BiaoTou;
                    sheet.Cells[i + 1, 2].Value = records[i].ZhanWei;
                }
                package.Save();
            }
            return dlg.FileName;
        }
    }
}
