using System.Windows;
using System.Windows.Controls;
using Torrovio.Core.UI.Behaviors;

namespace Torrovio.Core.UI.Controls
{
    /// <summary>
    /// A button whose template holds a drop down button; it raises the drop down events of that button as its own.
    /// </summary>
    public class TorrovioButton : ContentControl
    {
        public static readonly RoutedEvent DropDownOpeningEvent = EventManager.RegisterRoutedEvent(
            "DropDownOpening", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TorrovioButton));

        public static readonly RoutedEvent DropDownOpenedEvent = EventManager.RegisterRoutedEvent(
            "DropDownOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TorrovioButton));

        public static readonly RoutedEvent DropDownClosedEvent = EventManager.RegisterRoutedEvent(
            "DropDownClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TorrovioButton));

        public event RoutedEventHandler DropDownOpening
        {
            add => AddHandler(DropDownOpeningEvent, value);
            remove => RemoveHandler(DropDownOpeningEvent, value);
        }

        public event RoutedEventHandler DropDownOpened
        {
            add => AddHandler(DropDownOpenedEvent, value);
            remove => RemoveHandler(DropDownOpenedEvent, value);
        }

        public event RoutedEventHandler DropDownClosed
        {
            add => AddHandler(DropDownClosedEvent, value);
            remove => RemoveHandler(DropDownClosedEvent, value);
        }

        /// <summary>
        /// Raises the event of the given type from this button.
        /// </summary>
        public void RaiseEvent(TorrovioButtonEventType eventType, RoutedEventArgs args)
        {
            RoutedEvent routedEvent;
            switch (eventType)
            {
                case TorrovioButtonEventType.DropDownOpening:
                    routedEvent = DropDownOpeningEvent;
                    break;
                case TorrovioButtonEventType.DropDownOpened:
                    routedEvent = DropDownOpenedEvent;
                    break;
                default:
                    routedEvent = DropDownClosedEvent;
                    break;
            }

            RaiseEvent(new RoutedEventArgs(routedEvent, args?.OriginalSource ?? this));
        }
    }
}
