/*
 * Lets a window be dragged by pressing the left mouse button anywhere on it, once the attached
 * Move property is set to true. The change callback adds mouse and unload handlers to the window,
 * and the unload handler removes both again.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Torrovio.Diagnostics.Common.UI.Behaviors;

public static class WindowDrag
{
    public static readonly DependencyProperty MoveProperty = DependencyProperty.RegisterAttached("Move",
        typeof(bool), typeof(WindowDrag), new UIPropertyMetadata(new PropertyChangedCallback(MovePropertyChanged)));

    [AttachedPropertyBrowsableForChildren( IncludeDescendants = false)]
    [AttachedPropertyBrowsableForType(typeof(Window))]
    public static bool GetMove(DependencyObject obj)
    {
        return (bool)obj.GetValue(MoveProperty);
    }

    public static void SetMove(DependencyObject obj, bool value)
    {
        obj.SetValue(MoveProperty, value);
    }

    /// <summary>
    /// Acts only on a Window, only outside the designer and only when the new value is true. Any
    /// other element or value leaves the handlers as they are.
    /// </summary>
    private static void MovePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        if (obj is Window window && !DesignerProperties.GetIsInDesignMode(window) && (bool)e.NewValue)
        {
            window.MouseLeftButtonDown += Window_MouseLeftButtonDown;
            window.Unloaded += Window_Unloaded;
        }
    }

    private static void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is Window window)
        {
            // Runs inside the left-button-down handler, so the button is held, as DragMove
            // requires.
            window.DragMove();
        }
    }

    private static void Window_Unloaded(object sender, RoutedEventArgs e)
    {
        if (sender is Window window && !DesignerProperties.GetIsInDesignMode(window))
        {
            window.MouseLeftButtonDown -= Window_MouseLeftButtonDown;
            window.Unloaded -= Window_Unloaded;
        }
    }
}
