/*
 * Decides which side of a DockPanel each message-box button docks to, and as side effects sets the
 * panel's alignment and queues keyboard focus for the default button. It expects four bound
 * values: the button list, this button's index, the panel and the button's container element. Any
 * mismatch falls back to Dock.Right.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Torrovio.Core.Shared.Models;
using Torrovio.Core.UI.Utils;

namespace Torrovio.Core.UI.Converters
{
    public class MessageBoxButtonDockConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(values[0] is IList<MessageButtonInfo> buttonInfos) || !(values[1] is int index) || !(values[2] is DockPanel panel) || !(values[3] is FrameworkElement element))
                return Dock.Right;

            // With three buttons, index 2 is last, so when none is marked IsDefault that last
            // button is the one given focus.
            bool isLast = index == buttonInfos.Count - 1;

            //Default button has been marked or default button doesn't exit
            if (buttonInfos[index].IsDefault || (isLast && !buttonInfos.Any(b => b.IsDefault)))//FIX focus initialize issue
            {
                //Set keyboard focus in event handler for Window.ContentRendered event
                var button = UIHelper.FindVisualChild<Button>(element);
                // Focus is queued at Loaded dispatcher priority rather than set during the
                // conversion itself.
                button?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    button.Focusable = true;
                    button.Focus();
                }), DispatcherPriority.Loaded);
            }

            // When every button is unstyled the panel hugs the right edge and all buttons dock
            // left; otherwise it stretches and only the last button docks left.
            if (buttonInfos.All(b => b.Style == ButtonStyle.None))
            {
                //None Style = Don't Merge Style
                panel.HorizontalAlignment = HorizontalAlignment.Right;
                return Dock.Left;
            }

            panel.HorizontalAlignment = HorizontalAlignment.Stretch;
            return isLast ? Dock.Left : Dock.Right;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
