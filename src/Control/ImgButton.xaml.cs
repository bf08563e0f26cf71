/*
 * Shows a clickable image or, when Img is empty, a vector path, plus an optional caption, all
 * sized and colored through RelativeSource bindings to this control's own properties. A mouse
 * press on the border raises Click unless IsLock is true.
 */
using Form.Control;
using Stylet;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Form.Control
{
    public partial class ImgButton : UserControl, INotifyPropertyChanged
    {
        public string Img { get; set; }
        public string Text {  get; set; }
        public double BtnWidth { get; set; }
        public double BtnHeight { get; set; }
        public double ImgWidth { get; set; }
        public double ImgHeight { get; set; }
        public Geometry PathData { get; set; }
        public Visibility ImgVis { get; set; }
        public Visibility PathVis { get { return string.IsNullOrEmpty(Img) ? Visibility.Visible : Visibility.Collapsed; } }
        public bool IsLock { get; set; } = false;
        public SolidColorBrush BtnForeground { get; set; }
        public Visibility TextVisibility { get; set; }

        public event RoutedEventHandler Click;

        public event PropertyChangedEventHandler PropertyChanged;

        void Border_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any mouse button triggers this on press, not release, and the sender passed on is
            // the border, not this control.
            if (!IsLock)
            {
                Click?.Invoke(sender, e);
            }
        }

        public ImgButton()
        {
            InitializeComponent();
            // Defaults give a 36×36 hit area around a 30×30 image or path, with the caption
            // hidden.
            BtnWidth = 36;
            BtnHeight = 36;
            TextVisibility = Visibility.Collapsed;
            ImgWidth = 30;
            ImgHeight = 30;
        }
    }
}
