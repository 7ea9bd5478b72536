using System.Windows;

namespace Torrovio.Core.UI.Controls
{
    /// <summary>
    /// Base of the product's windows.
    /// </summary>
    public class TorrovioWindow : System.Windows.Window
    {
        public static readonly DependencyProperty SubHeaderProperty =
            DependencyProperty.Register(nameof(SubHeader), typeof(string), typeof(TorrovioWindow));

        /// <summary>
        /// The line under the window's title that names what the window is about (the automation
        /// a launch window runs, say).
        /// </summary>
        public string SubHeader
        {
            get => (string)GetValue(SubHeaderProperty);
            set => SetValue(SubHeaderProperty, value);
        }
    }
}
