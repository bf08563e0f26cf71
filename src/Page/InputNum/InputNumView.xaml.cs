/*
 * Borderless prompt that reads an integer from TxtNum and hands it to the callback given to the
 * constructor. Pressing anywhere on the window drags it, and confirm, cancel or the close glyph
 * all close it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Form.Page.InputNum
{
    /// <summary>
    /// InputNumView.xaml 的交互逻辑
    /// </summary>
    public partial class InputNumView : Window
    {
        public Action<int> Copy { get; set; }
        public InputNumView(Action<int> copy)
        {
            InitializeComponent();
            Copy = copy;

        }




        bool isFull = false;

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 2)
                {

                }
                else
                {
                    DragMove();
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Copy runs only when the text parses as an int. On blank or non-numeric text the window
        /// still closes, so the caller gets no callback.
        /// </summary>
        private void Confrim(object sender, RoutedEventArgs e)
        {
            if(int.TryParse(TxtNum.Text,out int count))
            {
                Copy(count);
            }
           
            this.Close();
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
