/*
 * Declares wrapping a WinForms Control in a WPF FrameworkElement. The second overload also hands
 * back a WindowsFormsHost through an out parameter.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace Torrovio.Design.Services;

/// <summary>
/// This interface provides the ability to create WinForms hosted controls which can be
/// used for adding WinForms controls to DataTemplates.
/// </summary>
public interface IWinFormsHostControlFactory
{
    FrameworkElement CreateHostControl(Control control);
    FrameworkElement CreateHostControl(Control control, out WindowsFormsHost host);
}
