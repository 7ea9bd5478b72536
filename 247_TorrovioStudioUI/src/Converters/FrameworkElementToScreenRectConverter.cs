/*
 * Turns a FrameworkElement into a function that measures the element's screen rectangle each time
 * it is invoked. The caller therefore gets the position current at call time rather than a fixed
 * Rect. Any other input yields null, and conversion back is ignored.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Torrovio.Studio.UI.Converters
{
    /// <summary>
    /// Converts value of FrameworkElement to Screen Rectangle.
    /// </summary>
    public class FrameworkElementToScreenRectConverter : IValueConverter
    {
        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is FrameworkElement element)
            {
                // Origin and size are each divided by the element's DPI scale. With a scale of
                // 1.5, a top-left of 300,150 and a render size of 600x300 become 200,100 and
                // 400x200. PointToScreen throws if the element is not connected to a presentation
                // source when the function runs.
                Func<Rect> rect = () =>
                {
                    var topLeft = element.PointToScreen(new Point(0, 0));
                    Rect rectangle = new Rect(topLeft, element.RenderSize);
                    DpiScale scale = VisualTreeHelper.GetDpi(element);
                    var adjustedRect = new Rect(
                        rectangle.X / scale.DpiScaleX,
                        rectangle.Y / scale.DpiScaleY,
                        rectangle.Width / scale.DpiScaleX,
                        rectangle.Height / scale.DpiScaleY);
                    return adjustedRect;
                };
                return rect;
            }

            return null;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
