/*
 * Extends the Windows Forms designer IUIService with error, exception, input-box, system and
 * scrollable message dialogs, WPF window display, an owner override and an Invoke hook.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace RaltaRix.Services
{
    public interface IExtendedUIService : IUIService
    {
        IWin32Window ForcedOwner { get; set; }
        void ShowError(string message, string caption);
        /// <summary>
        /// Invoke takes a delegate and its argument array and returns an IAsyncResult.
        /// </summary>
        IAsyncResult Invoke(Delegate method, object[] args);
        /// <summary>
        /// The entered text comes back through result, next to the DialogResult; passwordChar is a
        /// bool switch.
        /// </summary>
        DialogResult ShowInputBox(string message, string caption, string input, out string result, bool passwordChar);
        void ShowException(Exception exception);
        void ShowException(Exception exception, string caption);
        void ShowException(string message);
        void ShowException(string message, string caption);
        /// <summary>
        /// System message takes an explicit owner, an icon and buttons, and returns the
        /// DialogResult.
        /// </summary>
        DialogResult ShowSystemMessage(IWin32Window owner, string caption, string message, MessageBoxIcon icon, MessageBoxButtons buttons);
        DialogResult ShowScrollableMessage(string message, string caption, MessageBoxButtons buttons);
        /// <summary>
        /// Takes a WPF Window and returns bool?, the result type of WPF's Window.ShowDialog.
        /// </summary>
        bool? ShowDialog(Window window);
    }
}
