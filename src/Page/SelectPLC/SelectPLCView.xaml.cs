/*
 * Window for picking a controller model from a three-level catalogue. Clicking a first-level entry
 * loads its series, clicking a series loads its models, and clicking a model passes it to the
 * callback and closes the window. The window also handles its own maximize, minimize and title-bar
 * double-click.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Form.Model;

namespace Form.Page.SelectPLC;

public partial class SelectPLCView : Window
{
    /// <summary>
    /// True while the window fills the work area; Max flips it on each call.
    /// </summary>
    private bool isFull;
    /// <summary>
    /// Counts title-bar clicks within the 300 ms window used to detect a double-click.
    /// </summary>
    private int times;

    public PLCData PLCData { get; set; }

    public PLCInfo CurClass1 { get; set; }

    public PLCSeriesInfo CurClass2 { get; set; }

    public PLCMode CurClass3 { get; set; }

    public Action<PLCMode> Callback { get; set; }

    public SelectPLCView(PLCData plcData, Action<PLCMode> callback)
    {
        InitializeComponent();
        Callback = callback;
        PLCData = plcData;
    }

    /// <summary>
    /// The window starts maximized if the work area is no wider than its design width.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        if (!DesignerProperties.GetIsInDesignMode(this) &&
            WindowState == WindowState.Normal &&
            System.Windows.SystemParameters.WorkArea.Width <= Width
           )
            Max(null, null);

        BrdInit.Visibility = Visibility.Collapsed;
        this.CurClass1 = null;
        // Preselects the first top-level entry whose PlcFlag is 1. The model list starts empty
        // until a series is clicked.
        if (PLCData?.Class1PLCList != null)
            foreach (var item in PLCData.Class1PLCList)
                if (item.IsSelect)
                {
                    this.CurClass1 = item;
                    break;
                }
        ItemClass2.ItemsSource = CurClass1?.PLCSeriesInfos;
        ItemClass3.ItemsSource = null;
    }

    /// <summary>
    /// Restoring sets a centred 870 by 480 window. Maximizing covers the work area rather than the
    /// full screen, so the taskbar stays visible.
    /// </summary>
    private void Max(object sender, MouseButtonEventArgs e)
    {
        if (isFull)
        {
            Width = 870;
            Height = 480;
            Top = (System.Windows.SystemParameters.WorkArea.Height - Height) / 2;
            Left = (System.Windows.SystemParameters.WorkArea.Width - Width) / 2;
            PthMax.Data = Geometry.Parse("M0 0L8 0 8 8 0 8 0 0ZM1 2L7 2 7 7 1 7 1 2Z");
            isFull = false;
        }
        else
        {
            PthMax.Data = Geometry.Parse("M1 0L8 0 8 8 7 8 7 1 1 1 1 0ZM0 2L6 2 6 8 0 8 0 2ZM1 3L5 3 5 7 1 7 1 3Z");
            Top = 0;
            Left = 0;
            Width = System.Windows.SystemParameters.WorkArea.Width;
            Height = System.Windows.SystemParameters.WorkArea.Height;
            isFull = true;
        }
    }

    private void Close(object sender, MouseButtonEventArgs e)
    {
        Close();
    }

    private void Min(object sender, MouseButtonEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    /// <summary>
    /// Double-click detection: the first click (times = 1) starts a drag and a new 300 ms timer. A
    /// second click before that timer fires makes times 2, toggles maximize and resets the count.
    /// When the first timer ticks, it finds times already 0 and just stops.
    /// </summary>
    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(300)
        };
        timer.Tick += (s, args) =>
        {
            if (times > 1)
                Max(null, null);
            times = 0;
            timer.Stop();
        };
        times++;
        if (times < 2)
        {
            DragMove();
            timer.Start();
        }
        else
        {
            Max(null, null);
            times = 0;
            timer.Stop();
        }
    }

    private void Border_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ClickCount == 2)
            Max(null, null);
    }

    private void SelectClass1(object sender, MouseButtonEventArgs e)
    {
        // Ignores clicks whose element isn't bound to a PLCInfo. Choosing another entry clears the
        // model list so stale models can't be picked.
        if ((sender as FrameworkElement)?.DataContext is not PLCInfo entity) return;
        CurClass1 = entity;
        ItemClass2.ItemsSource = entity.PLCSeriesInfos;
        ItemClass3.ItemsSource = null;
    }

    private void SelectClass2(object sender, MouseButtonEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not PLCSeriesInfo entity) return;
        CurClass2 = entity;
        ItemClass3.ItemsSource = entity.PLCModes;
    }

    /// <summary>
    /// Picking a model ends the selection; the callback may be null.
    /// </summary>
    private void SelectClass3(object sender, MouseButtonEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not PLCMode entity) return;
        CurClass3 = entity;
        Callback?.Invoke(entity);
        Close();
    }
}
