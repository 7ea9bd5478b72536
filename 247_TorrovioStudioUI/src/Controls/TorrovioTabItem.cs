using System.Windows;
using System.Windows.Controls;

namespace Torrovio.Studio.UI.Controls
{
    /// <summary>
    /// A tab of a <see cref="TorrovioTabControl"/>; its header text is kept within <see cref="TextMaxWidth"/> when the
    /// tabs are resized to fit.
    /// </summary>
    public class TorrovioTabItem : TabItem
    {
        public static readonly DependencyProperty TextMaxWidthProperty =
            DependencyProperty.Register(nameof(TextMaxWidth), typeof(double), typeof(TorrovioTabItem), new PropertyMetadata(double.PositiveInfinity));

        public TorrovioTabItem()
        {
        }

        public TorrovioTabItem(TorrovioTabControl owner) : this()
        {
        }

        public double TextMaxWidth
        {
            get => (double)GetValue(TextMaxWidthProperty);
            set => SetValue(TextMaxWidthProperty, value);
        }
    }
}
