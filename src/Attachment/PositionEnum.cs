/*
 * Holds a shared position label and an attached WPF property that lets any element, such as a
 * button, carry an image path string.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Win32.SafeHandles;
using static System.Net.Mime.MediaTypeNames;

namespace Form.Attachment
{
    public class PositionEnumType
    {
        /// <summary>
        /// A fixed label string that callers use through the class name.
        /// </summary>
        public static string Right = "右侧";
    }

    public static class ImageProperties
    {
        /// <summary>
        /// Registered as attached and defaulting to an empty string, so GetImagePath returns that
        /// on elements where it was never set.
        /// </summary>
        public static readonly DependencyProperty ImagePathProperty =
            DependencyProperty.RegisterAttached("ImagePath", typeof(string), typeof(ImageProperties), new PropertyMetadata(""));
        /// <summary>
        /// These static Set/Get accessors let XAML use the property as ImageProperties.ImagePath on
        /// any UIElement.
        /// </summary>
        public static void SetImagePath(UIElement element, string value)
        {
            element.SetValue(ImagePathProperty, value);
        }
        public static string GetImagePath(UIElement element)
        {
            return (string)element.GetValue(ImagePathProperty);
        }
        public static void test(this System.Windows.Controls.Button btn)
        {
        }
    }

}
