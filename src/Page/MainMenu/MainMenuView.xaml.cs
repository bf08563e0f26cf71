/*
 * Hosts VarGrid, the grid of VarRange rows for the tab picked by MainMenuViewModel.SelectedIndex,
 * together with title-bar handling and exit logic. Each grid handler reads the view model from
 * DataContext, changes the selected tab's VarRanges and writes the change through XmlHelper, some
 * calls wrapped in EplanPorts.Method. CopyVarRow stores the selected ranges and a label on the
 * view model, and PasteVarRow later reads both back. Every close goes through StartExit, whose
 * _exitStarted flag keeps the title button and the system close from running it twice.
 * RestartToVersionSelect starts a fresh copy of the entry program before closing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Eplan.EplApi.Base;
using Form.Model;
using Form.Page.ModifyNode;
using HandyControl.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using Screen = Stylet.Screen;

namespace Form.Page.MainMenu
{
    /// <summary>
    /// MainMenuView.xaml 的交互逻辑
    /// </summary>
    public partial class MainMenuView : MainWindow
    {
        public MainMenuView()
        {
            InitializeComponent();
            StaticData.ProjectMainWindow.Written += text => TxtNotice.Text = text;
        }

        private void Max(object sender, MouseButtonEventArgs e)
        {
            // Every click starts its own 0.5 second timer. Only exactly two clicks before the
            // first timer fires toggle maximize; three give no change, and later timers find maxClicks
            // already 0.
            maxClicks += 1;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(0.5); // 延迟0.5秒
            timer.Tick += (_, _) =>
            {
                timer.Stop();
                if (maxClicks == 2)
                {
                    this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                }
                maxClicks = 0;
            };
            timer.Start();
        }

        private void Close(object sender, MouseButtonEventArgs e)
        {
            // The close button goes through StartExit instead of closing directly, so it shares
            // the once-only guard with a system close.
            StartExit("标题按钮");
        }

        private async void StartExit(string source)
        {
            // Close below raises OnClosing, which calls back into this method. The flag turns that
            // second call into a no-op, and any close request made during the delay is ignored the
            // same way.
            if (_exitStarted)
            {
                return;
            }

            _exitStarted = true;

            try
            {
                // After the await, the rest runs about 100 ms later on the window's dispatcher,
                // once the handler that started the exit has returned.
                await Task.Delay(100);
                Close();
            }
            catch (Exception ex)
            {
                // If Close throws, the exception is traced with its source and passed to
                // BaseService.WriteLog, and the process then exits with code 0. A failure in the
                // logging itself is swallowed, so the exit still happens.
                Trace.WriteLine($"[MainMenuView] StartExit failed, source={source}, exception={ex}");

                try
                {
                    BaseService.WriteLog($"菜单退出主窗口关闭失败,source={source}");
                    BaseService.WriteLog(ex.Message);
                    BaseService.WriteLog(ex.StackTrace ?? string.Empty);
                }
                catch
                {
                }

                Environment.Exit(0);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Both a system close and the Close call inside StartExit arrive here. base.OnClosing
            // runs in either case, and e.Cancel is never set.
            StartExit("系统窗口关闭");

            base.OnClosing(e);
        }

        private void OfficialSite_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Through the shell, so that the address opens in the default browser.
                Process.Start(new ProcessStartInfo { FileName = "https://www.vendor-site.example/", UseShellExecute = true });
            }
            catch
            {
                // ignore
            }
        }

        public void RestartToVersionSelect()
        {
            try
            {
                // When no entry assembly is available, exePath is empty and no new process starts,
                // but the window still closes.
                var exePath = Environment.ProcessPath ?? "";

                if (!string.IsNullOrWhiteSpace(exePath) && File.Exists(exePath))
                {
                    // ⭐ 必须起新进程
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = exePath,
                        UseShellExecute = true
                    });
                }

                // Clearing the flag lets the Close below run StartExit again from OnClosing
                // instead of stopping at the guard left by an earlier exit.
                _exitStarted = false;

                // ⭐ 关闭当前窗口（不要 Environment.Exit）
                Close();
            }
            catch (Exception ex)
            {
                // A failure shows its message and leaves this window open, because Close is
                // skipped.
                Message.PushAsync(ex.Message);
            }
        }


        private bool isFull = false;
        /// <summary>
        /// maxClicks is shared by every timer Max creates. _exitStarted stays true once an exit begins
        /// unless RestartToVersionSelect clears it.
        /// </summary>
        private int maxClicks = 0;
        private bool _exitStarted;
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
                    // A double click toggles maximize instead of dragging, and a maximized window
                    // is not dragged.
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
                    // A drag that cannot start (the button already released) is skipped.
                }
            }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// 编辑区域分组
        /// </summary>
        private void EditVarRow(object sender, RoutedEventArgs e)
        {
            try
            {
                if (VarGrid.SelectedItems != null)
                {
                    // Only the first selected range is edited, because the loop breaks after one
                    // modal dialog.
                    foreach (VarRange item in VarGrid.SelectedItems)
                    {
                        // The callback runs only when the dialog confirms with both fields filled.
                        // It updates the row in place, then saves a new VarRange through
                        // XmlHelper.saveVarRanges inside EplanPorts.Method. That VarRange carries
                        // the tab's ShebeiBiaoshi, the row's NowId, Er and Row, and the new Name
                        // and No.
                        // Cancelling leaves the row unchanged.
                        new ModifyNodeView(item.No, item.Name, (newNo, newName) => {

                            var viewModel = DataContext as MainMenuViewModel;

                            item.No = newNo;
                            item.Name = newName;

                            VarRange editedRange = new VarRange();
                            editedRange.ShebeiBiaoshi = viewModel.VarTabItems[viewModel.SelectedIndex].ShebeiBiaoshi;
                            editedRange.NowId = item.NowId;
                            editedRange.Er = item.Er;
                            editedRange.Row = item.Row;
                            editedRange.Name = newName;
                            editedRange.No = newNo;
                            EplanPorts.Method(transaction =>
                            {
                                XmlHelper.saveVarRanges(editedRange);
                            });
                        }).ShowDialog();

                        break;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 删除区域分组
        /// </summary>
        private void DeleteVarRow(object sender, RoutedEventArgs e)
        {
            try
            {
                if (VarGrid.SelectedItems != null)
                {
                    // The selection is copied with ToList first. Removing rows from VarRanges also
                    // drops them from SelectedItems, which would break a live enumeration.
                    foreach (VarRange item in VarGrid.SelectedItems.Cast<VarRange>().ToList())
                    {
                        var viewModel = DataContext as MainMenuViewModel;
                        viewModel.VarTabItems[viewModel.SelectedIndex].VarRanges.Remove(item);
                        // Each range leaves the grid collection first and is then deleted from
                        // storage by its NowId; the rows left are numbered 1..n again in both.
                        XmlHelper.deleteVarRangeById(item.NowId);
                        var ranges = viewModel.VarTabItems[viewModel.SelectedIndex].VarRanges;
                        for (int i = 0; i < ranges.Count; i++) ranges[i].Row = i + 1;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 预览区域
        /// </summary>
        private void PreviewVarRow(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// 更改表头
        /// </summary>
        private void VarValueChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var viewModel = DataContext as MainMenuViewModel;
                // The view model's CopyItems is pointed at the selected tab's own collection, not
                // a copy, so edits through it change that tab's data.
                viewModel.CopyItems = viewModel.VarTabItems[viewModel.SelectedIndex].CopyItems;
            }
            catch
            {

            }
        }

        /// <summary>
        /// 上移
        /// </summary>
        private void MoveVarUp(object sender, RoutedEventArgs e)
        {
            try
            {
                if (VarGrid.SelectedItems != null)
                {
                    foreach (VarRange item in VarGrid.SelectedItems)
                    {
                        // Row is 1-based, so only rows 2 and above can move up. The first movable
                        // selected row is handled, and the loop stops.
                        if (item.Row - 1 > 0)
                        {
                            BtnVarUp.IsEnabled = false;

                            var viewModel = DataContext as MainMenuViewModel;
                            var ranges = viewModel.VarTabItems[viewModel.SelectedIndex].VarRanges;


                            // The swap expects exactly one range to hold Row - 1. For example,
                            // moving Row 3 gives it 2, and the range that had 2 gets 3.
                            var targetItem = ranges.FirstOrDefault(x => x.Row == item.Row - 1);

                            item.Row -= 1;
                            targetItem.Row += 1;


                            // Both ranges are saved with their new Row values so storage matches
                            // the grid.
                            VarRange itemRecord = new VarRange();
                            itemRecord.ShebeiBiaoshi = viewModel.VarTabItems[viewModel.SelectedIndex].ShebeiBiaoshi;
                            itemRecord.NowId = item.NowId;
                            itemRecord.Er = item.Er;
                            itemRecord.Row = item.Row;
                            itemRecord.Name = item.Name;
                            itemRecord.No = item.No;
                            XmlHelper.saveVarRanges(itemRecord);

                            VarRange targetRecord = new VarRange();
                            targetRecord.ShebeiBiaoshi = viewModel.VarTabItems[viewModel.SelectedIndex].ShebeiBiaoshi;
                            targetRecord.NowId = targetItem.NowId;
                            targetRecord.Er = targetItem.Er;
                            targetRecord.Row = targetItem.Row;
                            targetRecord.Name = targetItem.Name;
                            targetRecord.No = targetItem.No;
                            XmlHelper.saveVarRanges(targetRecord);

                            // Sorting by Row puts the two swapped rows into display order.
                            ranges.Sort(x => x.Row);
                            break;
                        }
                    }
                }
                // The button is re-enabled on every path, including when the lookup or a save
                // throws.
                BtnVarUp.IsEnabled = true;
            }
            catch
            {
                BtnVarUp.IsEnabled = true;
            }
        }

        /// <summary>
        /// 下移
        /// </summary>
        private void MoveVarDown(object sender, RoutedEventArgs e)
        {
            try
            {
                if (VarGrid.SelectedItems != null)
                {
                    foreach (VarRange item in VarGrid.SelectedItems)
                    {
                        var viewModel = DataContext as MainMenuViewModel;
                        var ranges = viewModel.VarTabItems[viewModel.SelectedIndex].VarRanges;
                        // Moving down needs Row + 1 to be at most the range count, so the last row
                        // stays put; with 4 ranges, Row 4 cannot move.
                        if (item.Row + 1 <= ranges.Count)
                        {
                            BtnVarDown.IsEnabled = false;

                            // This is the same swap as MoveVarUp in the other direction: Row 2
                            // becomes 3 and the former 3 becomes 2. Both rows are saved, then the
                            // list is sorted.
                            var targetItem = ranges.FirstOrDefault(x => x.Row == item.Row + 1);

                            item.Row += 1;
                            targetItem.Row -= 1;


                            VarRange itemRecord = new VarRange();
                            itemRecord.ShebeiBiaoshi = viewModel.VarTabItems[viewModel.SelectedIndex].ShebeiBiaoshi;
                            itemRecord.NowId = item.NowId;
                            itemRecord.Er = item.Er;
                            itemRecord.Row = item.Row;
                            itemRecord.Name = item.Name;
                            itemRecord.No = item.No;
                            XmlHelper.saveVarRanges(itemRecord);

                            VarRange targetRecord = new VarRange();
                            targetRecord.ShebeiBiaoshi = viewModel.VarTabItems[viewModel.SelectedIndex].ShebeiBiaoshi;
                            targetRecord.NowId = targetItem.NowId;
                            targetRecord.Er = targetItem.Er;
                            targetRecord.Row = targetItem.Row;
                            targetRecord.Name = targetItem.Name;
                            targetRecord.No = targetItem.No;
                            XmlHelper.saveVarRanges(targetRecord);

                            ranges.Sort(x => x.Row);
                            break;
                        }

                    }
                }
                BtnVarDown.IsEnabled = true;
            }
            catch
            {
                BtnVarDown.IsEnabled = true;
            }
            BtnVarDown.IsEnabled = true;
        }

        /// <summary>
        /// 复制区域
        /// </summary>
        private void CopyVarRow(object sender, RoutedEventArgs e)
        {
            try
            {
                if (VarGrid.SelectedItems != null)
                {
                    var viewModel = DataContext as MainMenuViewModel;

                    // Each copy replaces the previous copied set.
                    viewModel.VarCopyItems.Clear();

                    // PasteVarRow compares this label with the target tab's DevTabIdStr to decide
                    // on the extra EplanPorts.CopyVarRow step.
                    viewModel.VarCopyName = XmlHelper.loadDevVariableTableLabel(viewModel.VarTabItems[viewModel.SelectedIndex].ShebeiBiaoshi);

                    foreach (VarRange item in VarGrid.SelectedItems)
                    {
                        // The stored items are the same VarRange objects shown in the grid, so
                        // later edits to those rows change what gets pasted.
                        viewModel.VarCopyItems.Add(item);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 粘贴区域
        /// </summary>
        private void PasteVarRow(object sender, RoutedEventArgs e)
        {
            try
            {
                var viewModel = DataContext as MainMenuViewModel;
                var ranges = viewModel.VarTabItems[viewModel.SelectedIndex].VarRanges;

                foreach (var item in viewModel.VarCopyItems)
                {
                    VarRange newRange = new VarRange();
                    newRange.ShebeiBiaoshi = viewModel.VarTabItems[viewModel.SelectedIndex].ShebeiBiaoshi;
                    // Every pasted range gets a new Guid as Er and goes after the current last
                    // row. Count grows with each Add, so three ranges pasted onto 5 get Rows 6, 7
                    // and 8.
                    newRange.Er = Guid.NewGuid().ToString();
                    newRange.Row = ranges.Count + 1;
                    newRange.Name = item.Name;
                    newRange.No = item.No;

                    EplanPorts.Method(transaction =>
                    {
                        XmlHelper.saveVarRanges(newRange);
                    });

                    // When the copy label matches the target tab's DevTabIdStr, the range is also
                    // written through EplanPorts.CopyVarRow. It keeps its own Er, so editing it
                    // leaves the source range's data alone.
                    if (viewModel.VarCopyName == viewModel.VarTabItems[viewModel.SelectedIndex].DevTabIdStr)
                    {
                        EplanPorts.CopyVarRow(newRange);
                    }

                    ranges.Add(newRange);


                    // Item settings stored for the source range (its own ShebeiBiaoshi and Er)
                    // are loaded, and each is saved as a new CopyItem for the pasted range (the
                    // current tab's ShebeiBiaoshi and the new Er), unless an equal one is stored
                    // there already. BiaoTouSeql and BàiáNèIsEnableds are collections assigned by
                    // reference, so the new item shares them with the loaded one.
                    XmlHelper.loadCopyItemsS(item.ShebeiBiaoshi, item.Er).ForEach((sourceItem) =>
                    {
                        CopyItem copyItem = new CopyItem();
                        copyItem.Bià = sourceItem.Bià;
                        copyItem.BàiáNè = sourceItem.BàiáNè;
                        copyItem.ZhanWèi = sourceItem.ZhanWèi;
                        copyItem.IsEnabled = sourceItem.IsEnabled;
                        copyItem.WeizhiHanshu = sourceItem.WeizhiHanshu;
                        copyItem.Dàibì = sourceItem.Dàibì;
                        copyItem.Row = sourceItem.Row;
                        copyItem.Len = sourceItem.Len;
                        copyItem.BeiZhu = sourceItem.BeiZhu;
                        copyItem.BiaoTouPreviw = sourceItem.BiaoTouPreviw;
                        copyItem.BiaoTouName = sourceItem.BiaoTouName;
                        copyItem.BiaoTouSeql = sourceItem.BiaoTouSeql;
                        copyItem.GenBiaoTou = sourceItem.GenBiaoTou;
                        copyItem.ChuLi = sourceItem.ChuLi;

                        copyItem.PinLiControl = sourceItem.PinLiControl;
                        copyItem.PinFa = sourceItem.PinFa;
                        copyItem.Merge = sourceItem.Merge;
                        copyItem.BiZhong = sourceItem.BiZhong;
                        copyItem.Color = sourceItem.Color;

                        copyItem.IsNew = sourceItem.IsNew;
                        copyItem.YouXiao = sourceItem.YouXiao;

                        copyItem.BàiáNèIsEnableds = sourceItem.BàiáNèIsEnableds;
                        copyItem.SelectedChuLi = sourceItem.SelectedChuLi;
                        copyItem.SelectedDataFrom = sourceItem.SelectedDataFrom;

                        copyItem.JieDian = sourceItem.JieDian;
                        copyItem.BiaoSelectedIndex = sourceItem.BiaoSelectedIndex;


                        copyItem.IsSingle = sourceItem.IsSingle;
                        copyItem.BindingType = sourceItem.BindingType;

                        copyItem.BingExports = sourceItem.BingExports;

                        XmlHelper.saveCopyItem(copyItem, viewModel.VarTabItems[viewModel.SelectedIndex].ShebeiBiaoshi, newRange.Er);
                    });

                }
            }
            catch (Exception ex)
            {
                // Any failure shows its message, and ranges saved and added before it remain.
                Message.PushAsync(ex.Message);
            }
        }

        private void VarGrid_RightSelect(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var selectedCount = VarGrid.SelectedItems.Count;
                // The context menu opens only when at least one row is selected.
                VarGrid.ContextMenu.IsOpen = selectedCount > 0;
            }
            catch (Exception)
            {

            }
        }
    }
}
