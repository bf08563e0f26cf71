/*
 * Shows the structure items to copy in an editable grid. The user can number the active
 * destination level in sequence and invert the per-row source and destination selections, then
 * confirm passes the whole collection to the caller's Copy callback. The collection is shared by
 * reference: the constructor clears its destination values, AutoNum and the invert buttons change
 * the items in place, and the callback receives those same objects. After the callback, unless
 * Config.Instance.ManualNum is set, each item's value for the active level is sent to a label
 * printer through ProtCard.SendMessageAsync.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Form.Page.Copy
{
    /// <summary>
    /// CopyView.xaml 的交互逻辑
    /// 　　复制结构
    /// </summary>
    public partial class CopyView : Window
    {
        public Stylet.BindableCollection<global::Form.Model.CopyItem> CopyItems { get; set; }
        public Action<Stylet.BindableCollection<global::Form.Model.CopyItem>> Copy { get; set; }
        /// <summary>
        /// TxtStep starts at 1 so AutoNum has a usable step even if the user never edits it; title
        /// only sets the caption in the custom title bar.
        /// </summary>
        public CopyView(Stylet.BindableCollection<global::Form.Model.CopyItem> copyItems, Action<Stylet.BindableCollection<global::Form.Model.CopyItem>> copy, string title = "复制")
        {
            InitializeComponent();
            TxtStep.Text = "1";
            this.TxtTitle.Text = title;
            CopyItems = copyItems;
            Copy = copy;
            // The chained assignment nulls Num and all three destination level values of every
            // item, so the grid opens with blank targets. Every DstL1, DstL2 and DstL3 must be
            // non-null or this throws.
            foreach (var item in CopyItems)
            {
                item.Num = item.DstL1 = item.DstL2 = item.DstL3 = null;
            }
            EditGrid.ItemsSource = CopyItems;
        }

        /// <summary>
        /// Records which of the two PthMax geometries Max last set; false matches the icon the XAML
        /// starts with.
        /// </summary>
        bool isFull = false;
        /// <summary>The window's place and size before Max made it full, restored by the next Max.</summary>
        Rect restoreBounds;
        /// <summary>
        /// 最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Max(object sender, MouseButtonEventArgs e)
        {
            isFull = !isFull;
            // The full state sizes the window to SystemParameters.WorkArea from the top-left
            // corner, so the taskbar stays visible.
            if (isFull)
            {
                restoreBounds = new Rect(Left, Top, Width, Height);
                Top = 0;
                Left = 0;
                Width = SystemParameters.WorkArea.Width;
                Height = SystemParameters.WorkArea.Height;
                PthMax.Data = Geometry.Parse("M152 192h312v40H192v272h-40V192z m384 0h288a40 40 0 0 1 40 40v288a40 40 0 0 1-40 40h-288a40 40 0 0 1-40-40V232a40 40 0 0 1 40-40z m8 40v272h272V232h-272z");
            }
            else
            {
                (Left, Top, Width, Height) = (restoreBounds.Left, restoreBounds.Top, restoreBounds.Width, restoreBounds.Height);
                PthMax.Data = Geometry.Parse("M880 112H144c-17.7 0-32 14.3-32 32v736c0 17.7 14.3 32 32 32h736c17.7 0 32-14.3 32-32V144c0-17.7-14.3-32-32-32z m-40 728H184V184h656v656z");
            }
        }

        private void Min(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// A double-click on the window toggles Max. A single press starts DragMove, which throws
        /// when the left button is already released, and the catch absorbs that.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 2)
                {
                    if (sender == this)
                    {
                        Max(sender, e);
                    }

                }
                else
                {
                    DragMove();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Chooses the level that AutoNum and Confrim work on: 1 is DstL1, 2 is DstL2 and 3 is
        /// DstL3. Any other value makes both skip every item.
        /// </summary>
        private int level = 1;

        /// <summary>Held from an item's clear until its 24 is sent, so the items' labels do not mix on the printer.</summary>
        private static readonly System.Threading.SemaphoreSlim PrintGate = new System.Threading.SemaphoreSlim(1);
        /// <summary>
        /// TxtNum starts with placeholder text, and AutoNum numbers nothing while it is not an
        /// integer. Clicking the border swaps either placeholder for 1 before focusing and leaves
        /// any other text unchanged.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (TxtNum.Text == "起始数字")
            {
                TxtNum.Text = "1";
            }
            else if (TxtNum.Text == "内容递增步长")
            {
                TxtNum.Text = "1";
            }
            TxtNum.Focus();
        }

        private void Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Row i gets the start number plus step times i, plus the number HasIntChars finds in that
        /// row's current value. The result goes into the active level and is mirrored into Num.
        /// </summary>
        private void AutoNum(object sender, RoutedEventArgs e)
        {
            // TryParse leaves step at 0 for blank or non-numeric text. Each case then turns 0 into
            // 1, while a negative step counts down.
            int.TryParse(TxtStep.Text, out int step);
            if (!int.TryParse(TxtNum.Text, out int start)) return;
            for (int i = 0; i < CopyItems.Count; i++)
            {
                switch (level)
                {
                    case 1:
                        step = (step == 0 ? 1 : step);
                        // Only foundNum1, prefix1, zeros1 and tail1 from this call are used
                        // afterwards; digits1 is overwritten on the next line.
                        StringHelper.HasIntChars( CopyItems[i].DstL1,out string prefix1,out string zeros1,out string tail1,out string digits1,out int foundNum1);

                        // Example: with TxtNum 5, step 2 and foundNum1 0, rows 0, 1 and 2 get 5, 7 and
                        // 9. With foundNum1 10, row 1 would get 17.
                        digits1 = (foundNum1 + (start + (step) * i)).ToString();
                        // When prefix1 is empty, only the bare number is kept. Otherwise the
                        // pieces are joined around the new number as prefix1, zeros1, number,
                        // tail1.
                        var numbered1 = string.IsNullOrEmpty(prefix1) ? digits1 : ( prefix1 + zeros1 + digits1 + tail1);
                        CopyItems[i].Num = numbered1;
                        CopyItems[i].DstL1 = numbered1;
                        break;
                    // Same steps as case 1, applied to DstL2; case 3 does the same for DstL3.
                    case 2:
                        step = (step == 0 ? 1 : step);
                        StringHelper.HasIntChars(CopyItems[i].DstL2, out string prefix2, out string zeros2, out string tail2, out string digits2, out int foundNum2);
                        digits2 = (foundNum2 + (start + (step) * i)).ToString();
                        var numbered2 = string.IsNullOrEmpty(prefix2) ? digits2 : (prefix2 + zeros2 + digits2 + tail2);
                        CopyItems[i].Num = numbered2;
                        CopyItems[i].DstL2 = numbered2;
                        break;
                    case 3:
                        step = (step == 0 ? 1 : step);
                        StringHelper.HasIntChars(CopyItems[i].DstL3, out string prefix3, out string zeros3, out string tail3, out string digits3, out int foundNum3);

                        digits3 = (foundNum3 + (start + (step) * i)).ToString();
                        var numbered3 = string.IsNullOrEmpty(prefix3) ? digits3 : (prefix3 + zeros3 + digits3 + tail3);
                        CopyItems[i].Num = numbered3;
                        CopyItems[i].DstL3 = numbered3;
                        break;
                }
            }
        }

        /// <summary>
        /// Each invert button flips one flag on every row, so a mixed selection becomes its
        /// complement. The other five handlers do the same for their own flag.
        /// </summary>
        private void DstL1Select_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in CopyItems)
            {
                item.DstL1Select = !item.DstL1Select;
            }
            EditGrid.ItemsSource = CopyItems;
        }

        private void DstL2Select_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in CopyItems)
            {
                item.DstL2Select = !item.DstL2Select;
            }
            EditGrid.ItemsSource = CopyItems;
        }

        private void DstL3Select_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in CopyItems)
            {
                item.DstL3Select = !item.DstL3Select;
            }
            EditGrid.ItemsSource = CopyItems;
        }

        private void Sour1Select_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in CopyItems)
            {
                item.Sour1Select = !item.Sour1Select;
            }
            EditGrid.ItemsSource = CopyItems;
        }

        private void SourL2Select_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in CopyItems)
            {
                item.SourL2Select = !item.SourL2Select;
            }
            EditGrid.ItemsSource = CopyItems;
        }

        private void SourL3Select_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in CopyItems)
            {
                item.SourL3Select = !item.SourL3Select;
            }
            EditGrid.ItemsSource = CopyItems;
        }

        private void Confrim(object sender, RoutedEventArgs e)
        {
            // The callback runs before any printing is queued, so a callback that throws stops the
            // printing and leaves the window open.
            Copy?.Invoke(CopyItems);
            // Because foreach gives each iteration a fresh item variable, every timer prints its
            // own item. All timers are started in this one loop with the same interval; PrintGate
            // then lets one item's commands go out at a time, in the order the timers fire.
            foreach (var item in CopyItems)
            {
                switch (level)
                {
                    case 1:
                        if (!Form.Model.ConfigFile.Instance.ManualNum)
                        {
                            // The DispatcherTimer is not tied to this window, so it still fires
                            // after Close at the end of the method, 0.2 s after it starts.
                            var timer = new System.Windows.Threading.DispatcherTimer()
                            {
                                Interval = TimeSpan.FromSeconds(0.2)
                            };
                            timer.Tick += async (_, _) =>
                             {
                                 // Stopping on the first tick makes the timer fire once.
                                 timer.Stop();
                                 await PrintGate.WaitAsync();
                                 // Commands go out in a fixed order: clear, 25, the content line,
                                 // print 1, then 24 after a 2 s pause. Each send starts only after
                                 // the step before it has finished.
                                 Dorrolio.ProtCard.SendMessageAsync("clear").ContinueWith(clearSent =>
                                 {
                                     // A faulted send shows 打印机错误! through ShowSnakebarError. The
                                     // next ContinueWith hangs off that error handler, which
                                     // completes or is cancelled in either case, so the next
                                     // command is sent whether or not this one failed.
                                     Dorrolio.ProtCard.SendMessageAsync("25")
                                                         .ContinueWith(failed25 => App.MainViewModel.ShowSnakebarError("打印机错误!"), TaskContinuationOptions.OnlyOnFaulted)
                                                         .ContinueWith(after25 =>
                                                         {
                                                             // The item's DstL1 value is wrapped in double quotes
                                                             // and followed by a space and a carriage return.
                                                             Dorrolio.ProtCard.SendMessageAsync("set_print_content:1:\"" + item.DstL1 + "\" \r")
                                                                                 .ContinueWith(failedContent => App.MainViewModel.ShowSnakebarError("打印机错误!"), TaskContinuationOptions.OnlyOnFaulted)
                                                                                 .ContinueWith(afterContent =>
                                                                                 {
                                                                                     // These continuations run on the default scheduler,
                                                                                     // so the 2 s Thread.Sleep blocks a thread-pool
                                                                                     // thread rather than the UI. print 1 is not awaited
                                                                                     // before the pause. Once 24 is sent, failed or not,
                                                                                     // the next item may print.
                                                                                     Dorrolio.ProtCard.SendMessageAsync("print 1").ContinueWith(failedPrint => App.MainViewModel.ShowSnakebarError("打印机错误!"), TaskContinuationOptions.OnlyOnFaulted);
                                                                                     System.Threading.Thread.Sleep(2000);
                                                                                     Dorrolio.ProtCard.SendMessageAsync("24").ContinueWith(failed24 => App.MainViewModel.ShowSnakebarError("打印机错误!"), TaskContinuationOptions.OnlyOnFaulted)
                                                                                                         .ContinueWith(after24 => PrintGate.Release());
                                                                                 });
                                                         });


                                 });
                             };
                            timer.Start();
                        }

                        break;
                    // Cases 2 and 3 send the same sequence with DstL2 or DstL3 as the content.
                    case 2:
                        if (!Form.Model.ConfigFile.Instance.ManualNum)
                        {

                            var timer = new System.Windows.Threading.DispatcherTimer()
                            {
                                Interval = TimeSpan.FromSeconds(0.2)
                            };
                            timer.Tick += async (_, _) =>
                            {
                                timer.Stop();
                                await PrintGate.WaitAsync();
                                Dorrolio.ProtCard.SendMessageAsync("clear").ContinueWith(clearSent =>
                                {
                                    Dorrolio.ProtCard.SendMessageAsync("25")
                                                        .ContinueWith(failed25 => App.MainViewModel.ShowSnakebarError("打印机错误!"), TaskContinuationOptions.OnlyOnFaulted)
                                                        .ContinueWith(after25 =>
                                                        {
                                                            Dorrolio.ProtCard.SendMessageAsync("set_print_content:1:\"" + item.DstL2 + "\" \r")
                                                                                .ContinueWith(failedContent => App.MainViewModel.ShowSnakebarError("打印机错误!"), TaskContinuationOptions.OnlyOnFaulted)
                                                                                .ContinueWith(afterContent =>
                                                                                {
                                                                                    Dorrolio.ProtCard.SendMessageAsync("print 1").ContinueWith(failedPrint => App.MainViewModel.ShowSnakebarError("打印机错误!"), TaskContinuationOptions.OnlyOnFaulted);
                                                                                    System.Threading.Thread.Sleep(2000);
                                                                                    Dorrolio.ProtCard.SendMessageAsync("24").ContinueWith(failed24 => App.MainViewModel.ShowSnakebarError("打印机错误!"), TaskContinuationOptions.OnlyOnFaulted)
                                                                                                        .ContinueWith(after24 => PrintGate.Release());
                                                                                });
                                                        });


                                });
                            };
                            timer.Start();

                        }
                        break;
                    case 3:
                        if (!Form.Model.ConfigFile.Instance.ManualNum)
                        {
                            var timer = new System.Windows.Threading.DispatcherTimer()
                            {
                                Interval = TimeSpan.FromSeconds(0.2)
                            };
                            timer.Tick += async (_, _) =>
                            {
                                timer.Stop();
                                await PrintGate.WaitAsync();
                                Dorrolio.ProtCard.SendMessageAsync("clear").ContinueWith(clearSent =>
                                {
                                    Dorrolio.ProtCard.SendMessageAsync("25")
                                                        .ContinueWith(failed25 => App.MainViewModel.ShowSnakebarError("打印机错误!"), TaskContinuationOptions.OnlyOnFaulted)
                                                        .ContinueWith(after25 =>
                                                        {
                                                            Dorrolio.ProtCard.SendMessageAsync("set_print_content:1:\"" + item.DstL3 + "\" \r")
                                                                                .ContinueWith(failedContent => App.MainViewModel.ShowSnakebarError("打印机错误!"), TaskContinuationOptions.OnlyOnFaulted)
                                                                                .ContinueWith(afterContent =>
                                                                                {
                                                                                    Dorrolio.ProtCard.SendMessageAsync("print 1").ContinueWith(failedPrint => App.MainViewModel.ShowSnakebarError("打印机错误!"), TaskContinuationOptions.OnlyOnFaulted);
                                                                                    System.Threading.Thread.Sleep(2000);
                                                                                    Dorrolio.ProtCard.SendMessageAsync("24").ContinueWith(failed24 => App.MainViewModel.ShowSnakebarError("打印机错误!"), TaskContinuationOptions.OnlyOnFaulted)
                                                                                                        .ContinueWith(after24 => PrintGate.Release());
                                                                                });
                                                        });


                                });
                            };
                            timer.Start();
                        };
                        break;
                }
            }

            this.Close();
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// F3 numbers the grid's selection, or the current cell's row, from the start number in steps
        /// of the step box; with neither nothing happens. An open cell edit is committed first, and
        /// one that cannot be committed stops it.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F3 && (EditGrid.Grd.CurrentCell.IsValid || EditGrid.Grd.SelectedCells.Count > 0)
                && EditGrid.Grd.CommitEdit(DataGridEditingUnit.Row, true))
                EditGrid.ApplyNumbering(TxtNum.Text, TxtStep.Text);
        }
    }
}
