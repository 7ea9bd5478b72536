/*
 * Wraps a WinForms control for use in WPF. The control is placed in a WindowsFormsHost inside a
 * Grid whose background copies the control's BackColor, and the Grid is returned. The one-argument
 * overload discards the host.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using Torrovio.RaltaRix;

namespace Torrovio.Design.Services;

[ExcludeFromCodeCoverage]
[Service(typeof(IWinFormsHostControlFactory), ServiceType.Transient)]
public class WinFormsHostControlFactory : IWinFormsHostControlFactory
{
    public FrameworkElement CreateHostControl(System.Windows.Forms.Control control)
    {
        return CreateHostControl(control, out _);
    }

    public FrameworkElement CreateHostControl(System.Windows.Forms.Control control, out WindowsFormsHost host)
    {
        if (control is null)
        {
            throw new ArgumentNullException(nameof(control));
        }

        // The colour is read once, so later BackColor changes do not reach the Grid; all four ARGB
        // channels, alpha included, are copied into the WPF brush.
        var backColor = control.BackColor;

        Grid result = new()
        {
            Background = new SolidColorBrush(Color.FromArgb(backColor.A, backColor.R, backColor.G, backColor.B))
        };

        // The host's font size is fixed at 11, and drops are allowed on it.
        host = new WindowsFormsHost
        {
            Child = control,
            AllowDrop = true,
            FontSize = 11
        };

        result.Children.Add(host);
        return result;
    }
}
