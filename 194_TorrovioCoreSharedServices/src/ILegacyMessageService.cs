/*
 * Wraps Windows Forms dialogs: ShowMessage takes the full MessageBox parameter set, and ShowInput
 * returns a DialogResult with the typed text in its out parameter.
 */
using System.Windows.Forms;

namespace Torrovio.Core.Shared.Services
{
    public interface ILegacyMessageService
    {
        DialogResult ShowMessage(IWin32Window owner, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options);

        DialogResult ShowInput(string message, string title, string defaultValue, out string inputValue);
    }
}
