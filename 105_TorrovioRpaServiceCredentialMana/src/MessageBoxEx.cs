using System.Windows.Forms;

namespace Torrovio.RpaService.CredentialManagerUI
{
    /// <summary>
    /// The credential manager's message box: shown over the form that owns it, so the question
    /// stays in front of the credential manager window.
    /// </summary>
    public static class MessageBoxEx
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}
