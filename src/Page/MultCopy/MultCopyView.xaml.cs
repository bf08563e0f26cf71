/*
 * Edits a list of copy groups in a dialog, each group being a collection of CopyItem rows, with
 * EditGrid bound straight to the caller's collection so edits happen in place. AutoNum resizes the
 * group list to a requested count between 1 and 30. It rewrites the first item's Bià in each kept
 * group and builds new groups from the previous group's rows with rebuilt BàiáNè values. Confrim
 * hands that same collection to the Copy callback and closes; Cancel and the title close button
 * close without calling it, though grid edits already made stay in the collection.
 */
using Stylet;
using System.Windows;
using System.Windows.Input;
using Form.Model;
using System.Windows.Threading;
using System;
using HandyControl.Controls;

namespace Form.Page.MultCopy
{
    /// <summary>
    /// MultCopyView.xaml 的交互逻辑
    /// </summary>
    public partial class MultCopyView : System.Windows.Window
    {
        public BindableCollection<BindableCollection<CopyItem>> CopyItems { get; set; }
        public Action<BindableCollection<BindableCollection<CopyItem>>> Copy { get; set; }

        bool isSingle { get; set; }


        public MultCopyView(BindableCollection<BindableCollection<CopyItem>> copyItems, bool isSingle, Action<BindableCollection<BindableCollection<CopyItem>>> copy)
        {
            InitializeComponent();
            this.CopyItems = copyItems;
            this.isSingle = isSingle;
            this.Copy = copy;

            EditGrid.ItemsSource = CopyItems;

        }


        private bool isFull = false;
        private int times = 0;
        private void Max(object sender, MouseButtonEventArgs e)
        {

            // Each click bumps times and starts its own 0.5 second timer. The first timer to fire
            // toggles maximize only if exactly two clicks arrived, then resets the count, so the
            // later timers see 0 and do nothing; three quick clicks give times 3 and no toggle.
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
                    // A double click on the drag area toggles the maximized state instead of
                    // dragging, and a maximized window is never dragged.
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
                // A non-numeric count or step throws here, and the catch reports it before any
                // group has changed.
                int count = int.Parse(TxtNum.Text.Trim());
                int step = int.Parse(TxtStep.Text.Trim());

                if (count < 1 || count > 30) { Message.PushAsync("数量只能在1-30之间"); return; }

                // With no groups there is no row to model new groups on, so nothing happens.
                if (CopyItems.Count != 0)
                {
                    // Groups beyond the requested count are removed from the end.
                    for (int i = CopyItems.Count; i > count; i--)
                    {
                        CopyItems.RemoveAt(i - 1);
                    }

                    int n = CopyItems.Count;

                    // Each group's first item gets the first group's first Bià plus (n - 1) *
                    // step, with n counting down from the group count to 1. CopyItems[0][0].Bià is
                    // read once, before the first pass sets it.
                    int baseBia = int.Parse(CopyItems[0][0].Bià);
                    foreach (var group in CopyItems)
                    {
                        group[0].Bià = (baseBia + (n - 1) * step).ToString();
                        n--;
                    }

                    if (CopyItems.Count < count)
                    {
                        // New groups are appended one at a time, each modelled on the group just
                        // before it, so i - 1 always points at an existing group.
                        for (int i = CopyItems.Count; i < count; i++)
                        {
                            // The previous group's first BàiáNè is split at its first "-":
                            // beforeStr is the text before it, and idStr everything after it.
                            // Without a "-", IndexOf gives -1, Substring throws, and the catch
                            // stops the loop with the groups added so far kept.
                            var index = CopyItems[i - 1][0].BàiáNè.IndexOf("-");
                            var beforeStr = CopyItems[i - 1][0].BàiáNè.Substring(0, index);
                            var idStr = CopyItems[i - 1][0].BàiáNè.Substring(index + 1);


                            ItemPinlian itemPinlian = new ItemPinlian
                            {
                                Name = idStr,
                                IsByPeiZhi = true,
                                Sheets = new BindableCollection<Sheet>()
                            };

                            foreach (var item in CopyItems[i - 1])
                            {
                                Sheet sheet = new Sheet()
                                {
                                    BiaoTou = item.BàiáNè.Replace("-" + itemPinlian.Name, ""),
                                    ZhanWei = item.ZhanWèi

                                };
                                itemPinlian.Sheets.Add(sheet);
                            }

                            // TitleIndex yields a pad string numberPad and a position start, and the
                            // first start characters of beforeStr become the prefix of the new
                            // number.
                            var numberPad = ItemValueHelper.TitleIndex(beforeStr, out int start);
                            // The code is start + i in hexadecimal, left-padded with numberPad's first
                            // character to numberPad's length. For example, numberPad "000" and start + i = 26
                            // give "1a" plus one pad, "01a". A code longer than numberPad makes the pad
                            // count negative, and the string constructor throws.
                            var newCode = Convert.ToString(start + i, 16);
                            var padding = new string(numberPad[0], numberPad.Length - newCode.Length);
                            var newNo = $"{beforeStr.Substring(0, start)}{padding}{newCode}";
                            var newName = $"{newNo}-{itemPinlian.Name}";

                            // rowIndex numbers the new group's items from 1. An item with a blank
                            // ZhanWei gets Left(1) as its WeizhiHanshu, and the others get
                            // Left(rowIndex).
                            var rowIndex = 1;


                            BindableCollection<CopyItem> newGroup = new BindableCollection<CopyItem>();
                            foreach (var sheet in itemPinlian.Sheets)
                            {
                                // BindingType is "流水复制" when the modelled group had more than one
                                // row, otherwise "无".
                                var copyItem = new CopyItem()
                                {
                                    BàiáNè = $"{sheet.BiaoTou}{newName}",
                                    ZhanWèi = sheet.ZhanWei,
                                    IsEnabled = true,
                                    WeizhiHanshu = string.IsNullOrWhiteSpace(sheet.ZhanWei) ? $"Left(1)" : $"Left({rowIndex})",
                                    Row = rowIndex,
                                    Len = 1,
                                    BeiZhu = $"整体自动导出列1*1",
                                    BiaoTouPreviw = itemPinlian.Name,
                                    BiaoTouName = sheet.BiaoTou,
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

                                    BindingType = itemPinlian.Sheets.Count > 1 ? "流水复制" : "无"
                                };

                                newGroup.Add(copyItem);

                                rowIndex += 1;
                            }
                            CopyItems.Add(newGroup);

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
            // Copy receives the very collection EditGrid edited, not a copy of it.
            this.Copy(CopyItems);
            this.Close();
        }
        private void Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
