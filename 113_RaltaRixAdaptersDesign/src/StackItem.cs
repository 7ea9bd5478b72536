using System.Windows;
using System.Windows.Media;

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// An icon of a stack of status icons (FormResources): its image, its tool tip text in Tag,
    /// and a Visibility bound to the state it shows.
    /// </summary>
    public class StackItem : FrameworkElement
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(StackItem));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
    }
}
