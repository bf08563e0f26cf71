/*
 * Edits a flat list of CopyItem rows in a dialog whose grid is bound to the caller's collection,
 * so every change happens in place. AutoNum resizes the list to a count between 1 and 30 and
 * appends rows derived from the previous row. ExportExcel writes each row's BàiáNè and ZhanWèi
 * out. ImportExcel reads a worksheet back, updating matching rows and appending new ones, and sets
 * IsImportExcel. Confrim passes that flag to the Copy callback together with the list before
 * closing. The title bar handlers give drag, minimize, double-click maximize and close.
 */
using Stylet;
using System.Windows;
using System.Windows.Input;
using Form.Model;
using System.Windows.Threading;
using System;
using System.Diagnostics;
using OfficeOpenXml;

using System.IO;
using System.Linq;
using HandyControl.Controls;
using static OfficeOpenXml.ExcelErrorValue;

namespace Form.Page.ModiItem
{
    /// <summary>
    /// ModiItemView.xaml 的交互逻辑
    /// </summary>
    public partial class ModiItemView : System.Windows.Window
    {
        public BindableCollection<CopyItem> CopyItems { get; set; }
        public Action<BindableCollection<CopyItem>, bool> Copy { get; set; }
        /// <summary>
        /// Turns true only after an import succeeds in this dialog and is never cleared, so one
        /// import marks every later Confrim of this window.
        /// </summary>
        public bool IsImportExcel { get; set; } = false;





        public ModiItemView(BindableCollection<CopyItem> copyItems, Action<BindableCollection<CopyItem>, bool> copy)
        {
            InitializeComponent();
            this.CopyItems = copyItems;
            this.Copy = copy;
            EditGrid.ItemsSource = CopyItems;

        }


        private bool isFull = false;
        private int times = 0;
        private void Max(object sender, MouseButtonEventArgs e)
        {

            // Clicks are counted per 0.5 second window. Only exactly two clicks before the first
            // timer fires toggle maximize; more clicks leave the state alone, and the later timers
            // find times already reset to 0.
            times += 1;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(0.5); // 延迟0.5秒
            timer.Tick += (s, tickArgs) =>
            {
                timer.Stop();
                if (times == 2)
                {
                    this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                }
                times = 0;
            };
            timer.Start();
        }
        private void Min(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (isFull == false)
            {
                try
                {
                    Keyboard.ClearFocus();
                    // A double click toggles maximize rather than starting a drag, and a maximized
                    // window is not dragged.
                    if (e.ClickCount > 1)
                    {
                        this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                        return;
                    }
                    if (this.WindowState == WindowState.Maximized) return;
                    this.DragMove();
                }
                catch
                {
                    // A failed drag is skipped.
                }
            }
        }
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }


        private void AutoNum(object sender, RoutedEventArgs e)
        {
            try
            {
                // Non-numeric input throws before anything changes, and the catch reports it.
                int count = int.Parse(TxtNum.Text.Trim());
                int step = int.Parse(TxtStep.Text.Trim());

                if (count < 1 || count > 30) { Message.PushAsync("数量只能在1-30之间"); return; }

                // An empty list has no previous row to derive from, so nothing happens.
                if (CopyItems.Count != 0)
                {
                    for (int i = CopyItems.Count; i > count; i--)
                    {
                        CopyItems.RemoveAt(i - 1);
                    }

                    int n = CopyItems.Count;

                    // Each row's Bià becomes the first row's Bià plus (n - 1) * step, with n
                    // counting down from the row count to 1. The first row's Bià is read once,
                    // before the first pass rewrites it.
                    int baseBia = int.Parse(CopyItems[0].Bià);
                    foreach (var item in CopyItems)
                    {
                        item.Bià = (baseBia + (n - 1) * step).ToString();
                        n--;
                    }

                    if (CopyItems.Count < count)
                    {
                        // Rows are appended one by one from index Count up to count - 1, each
                        // reading the row just before it.
                        for (int i = CopyItems.Count; i < count; i++)
                        {
                            // idStr is the tail of the previous BàiáNè starting at its first "-",
                            // dash included. A BàiáNè without "-" makes Substring throw, and the
                            // catch ends the loop with the rows added so far kept.
                            var index = CopyItems[i - 1].BàiáNè.IndexOf("-");
                            var idStr = CopyItems[i - 1].BàiáNè.Substring(index, CopyItems[i - 1].BàiáNè.Length - index);

                            // The new BàiáNè is "h", then the previous row's Dàibì in hexadecimal,
                            // then idStr. For example, Dàibì 26 and idStr "-X1" give "h1a-X1".
                            CopyItems.Add(new CopyItem
                            {
                                BàiáNè = $"h{Convert.ToString(CopyItems[i - 1].Dàibì, 16)}{idStr}",
                                ZhanWèi = CopyItems[i - 1].ZhanWèi,
                                IsEnabled = true,
                                WeizhiHanshu = $"Left(1)",
                                Row = 1,
                                Len = 1,
                                BeiZhu = "整体自动导出列1*1",
                                BiaoTouPreviw = "h",
                                BiaoTouName = "",
                                BiaoTouSeql = new BindableCollection<string>(),
                                GenBiaoTou = true,
                                ChuLi = "",
                                PinLiControl = false,
                                PinFa = false,
                                Merge = false,
                                BiZhong = false,
                                Color = false,
                                IsNew = false,
                                YouXiao = false,

                                BàiáNèIsEnableds = new BindableCollection<bool>() { true, false, false },
                                SelectedChuLi = 0,
                                SelectedDataFrom = 0,

                                JieDian = null,
                                BiaoSelectedIndex = -1,

                                IsSingle = true,

                                BindingType = "无"
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Message.PushAsync("自动编号失败：" + ex.Message);
            }

        }

        private void Confrim(object sender, RoutedEventArgs e)
        {

            // The flag tells the callback whether an Excel import changed the list.
            this.Copy(CopyItems, IsImportExcel);
            this.Close();
        }
        private void Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }



        /// <summary>
        /// 导出excel
        /// </summary>
        private void ExportExcel(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only BàiáNè and ZhanWèi go out, wrapped as Sheet records. The name "点号配置" passed
                // here is also the worksheet name ImportExcel looks up.
                ExcelExportHelper.ExportExcel(CopyItems.Select(x => new Sheet()
                {
                    BiaoTou = x.BàiáNè,
                    ZhanWei = x.ZhanWèi
                }).ToList(), "点号配置", "D:", "配置表", "Sheet");
            }
            catch
            {

            }
        }

        /// <summary>
        /// 导入excel
        /// </summary>
        private void ImportExcel(object sender, RoutedEventArgs e)
        {
            try
            {
                // This catch reports every failure inside it with the same message about the file
                // being open in another program. That includes a missing worksheet or an empty
                // sheet.
                try
                {
                    System.Windows.Forms.OpenFileDialog openDialog = new System.Windows.Forms.OpenFileDialog();
                    openDialog.Multiselect = false;
                    openDialog.InitialDirectory = Path.GetTempPath();
                    openDialog.Filter = "Excel文件|*.xlsx|Excel文件|*.xls";
                    if (openDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        if (!string.IsNullOrEmpty(openDialog.FileName))
                        {
                            FileInfo fileInfo = new FileInfo(openDialog.FileName);
                            using ExcelPackage package = new ExcelPackage(fileInfo);





                            // The name lookup gives null when no worksheet has this name, and the
                            // Dimension access below then throws into the catch; the package is
                            // disposed on the way out either way.
                            var worksheet = package.Workbook.Worksheets["点号配置"];

                            BindableCollection<Sheet> records = new BindableCollection<Sheet>();

                            // Dimension is null on a sheet with no cells, so an empty sheet also
                            // ends in the catch.
                            var rows = worksheet.Dimension.Rows;



                            // Reading starts at row 1, so there is no header row. Column 1 becomes
                            // BiaoTou and column 2 ZhanWei, and rows whose first cell is blank are
                            // dropped.
                            for (int i = 1; i <= rows; i++)
                            {
                                Sheet record = new Sheet();
                                record.BiaoTou = worksheet.Cells[i, 1].Text.Trim();
                                record.ZhanWei = worksheet.Cells[i, 2].Text.Trim();

                                if (!string.IsNullOrWhiteSpace(record.BiaoTou))
                                    records.Add(record);
                            }

                            // Rows match existing items by exact BàiáNè. A match only has its
                            // ZhanWèi replaced, and an unmatched row is appended with default
                            // settings. If the file repeats a BiaoTou, the later occurrence
                            // overwrites the earlier one's ZhanWèi, so the last row wins.
                            foreach (var item in records)
                            {
                                var targetItem = CopyItems.FirstOrDefault(x => x.BàiáNè == item.BiaoTou);

                                if (targetItem != null) targetItem.ZhanWèi = item.ZhanWei;
                                else CopyItems.Add(new CopyItem()
                                {
                                    BàiáNè = item.BiaoTou,
                                    ZhanWèi = item.ZhanWei,
                                    IsEnabled = true,
                                    WeizhiHanshu = "Left(1)",
                                    Row = 1,
                                    Len = 1,
                                    BeiZhu = "整体自动导出列1*1",
                                    BiaoTouPreviw = "h",
                                    BiaoTouName = "",
                                    BiaoTouSeql = new BindableCollection<string>(),
                                    GenBiaoTou = true,
                                    ChuLi = "",
                                    PinLiControl = false,
                                    PinFa = false,
                                    Merge = false,
                                    BiZhong = false,
                                    Color = false,
                                    IsNew = false,
                                    YouXiao = false,

                                    BàiáNèIsEnableds = new BindableCollection<bool>() { true, false, false },
                                    SelectedChuLi = 0,
                                    SelectedDataFrom = 0,
                                    JieDian = null,
                                    BiaoSelectedIndex = -1,

                                    IsSingle = true,
                                    BindingType = "无"
                                });
                            }

                            // Set only after every row has been merged, so a failed import leaves
                            // the flag as it was.
                            IsImportExcel = true;

                            HandyControl.Controls.MessageBox.Show("导入成功", "提示");
                        }
                    }
                }
                catch
                {
                    HandyControl.Controls.MessageBox.Show("请确认Excel是否已被其它程序使用", "打开错误");
                }
            }
            catch(Exception ex)
            {

            }
        }
    }
}
