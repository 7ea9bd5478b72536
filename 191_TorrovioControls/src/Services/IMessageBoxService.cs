/*
 * Shows message boxes and an input box and returns the DialogResult for the button that closed
 * them.
 */
using System.Windows.Forms;

namespace Torrovio.Controls.Services;

public interface IMessageBoxService
{
    DialogResult MessageBox(string message);

    /// <summary>
    /// From here on, each overload adds one parameter after topMost. The last MessageBox overload
    /// drops topMost and takes an owner window instead.
    /// </summary>
    DialogResult MessageBox(bool topMost, string message);

    DialogResult MessageBox(bool topMost, string message, string caption);

    DialogResult MessageBox(bool topMost, string message, string caption, MessageBoxButtons buttons);

    DialogResult MessageBox(bool topMost, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);

    DialogResult MessageBox(bool topMost, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton);

    DialogResult MessageBox(bool topMost, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options);

    DialogResult MessageBox(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options, IWin32Window owner);

    /// <summary>
    /// The typed text comes back in inputValue, and the DialogResult tells which button closed the
    /// box.
    /// </summary>
    DialogResult InputBox(string message, string title, string defaultValue, out string inputValue);
}
