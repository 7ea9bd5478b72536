/*
 * Shows modal message boxes and an input box by handing every request to the legacy message
 * service. The public MessageBox overloads form a chain, and each one fills in one default before
 * calling the next, until the options overload turns the topMost flag into an option bit. The
 * owner overload skips the chain and goes straight to ShowMessageBox. When no owner is given, the
 * service looks up the current top-most window through the window management service and converts
 * it to a Win32 owner on the UI thread through the invoker.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Core.Services;
using Torrovio.Shared;

namespace Torrovio.Controls.Services
{
    ///<summary>
    /// Default implementation of the IMessageBoxService which renders the MessageBox
    ///</summary>
    [Service(typeof(IMessageBoxService), ServiceType.IntellisenseStatistics, SupportedContainers.All)]
    [ToolboxBitmap(typeof(IMessageBoxService), "MessageDialog.bmp")]
    public class MessageBoxService : IMessageBoxService
    {
        /// <summary>
        /// Raw option bit that the topMost overload ORs into the caller's options; the explicit
        /// cast is needed because MessageBoxOptions declares no named member for it.
        /// </summary>
        private const MessageBoxOptions MB_TOPMOST = (MessageBoxOptions)0x40000;

        private readonly IWindowManagementService mWindowManagementService;
        private readonly IWindowHelperService mWindowHelperService;
        private readonly ILegacyMessageService mLegacyMessageService;
        private readonly IUIThreadInvoker mUIThreadInvoker;

        public MessageBoxService(IWindowManagementService windowManagementService, IWindowHelperService windowHelperService, ILegacyMessageService legacyMessageService, IUIThreadInvoker uiThreadInvoker)
        {
            this.mWindowManagementService = windowManagementService;
            mWindowHelperService = windowHelperService;
            mLegacyMessageService = legacyMessageService;
            mUIThreadInvoker = uiThreadInvoker;
        }

        public DialogResult MessageBox(string message)
        {
            // Defaults to topMost true, so the simplest call always sets the top-most bit; the
            // chain then adds a null caption, OK, the Information icon, Button1 and no other
            // options.
            return MessageBox(true, message);
        }

        public DialogResult MessageBox(bool topMost, string message)
        {
            return MessageBox(topMost, message, null);
        }

        public DialogResult MessageBox(bool topMost, string message, string caption)
        {
            return MessageBox(topMost, message, caption, MessageBoxButtons.OK);
        }

        [RecordingManualStepParameter("topMost", true, false)]
        public DialogResult MessageBox(bool topMost, string message, string caption, MessageBoxButtons buttons)
        {
            return MessageBox(topMost, message, caption, buttons, MessageBoxIcon.Information);
        }

        public DialogResult MessageBox(bool topMost, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox(topMost, message, caption, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        public DialogResult MessageBox(bool topMost, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox(topMost, message, caption, buttons, icon, defaultButton, 0);
        }

        public DialogResult MessageBox(bool topMost, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options)
        {
            // OR keeps any bits the caller already set; for example, options 0 with topMost true
            // becomes just the top-most bit.
            if (topMost)
                options |= MB_TOPMOST;

            return ShowMessageBox(message, caption, buttons, icon, defaultButton, options, null);
        }

        public DialogResult MessageBox(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options, IWin32Window owner)
        {
            // Unlike the chained overloads, this one never adds the top-most bit, and a non-null
            // owner bypasses the top-most window lookup.
            return ShowMessageBox(message, caption, buttons, icon, defaultButton, options, owner);
        }

        public DialogResult InputBox(string message, string title, string defaultValue, out string inputValue)
        {
            return mLegacyMessageService.ShowInput(message, title, defaultValue, out inputValue);
        }

        private DialogResult ShowMessageBox(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options, IWin32Window? owner)
        {
            // A null owner is replaced by the top-most window's handle, which may itself be null
            // when no window is found.
            return mLegacyMessageService.ShowMessage(owner ?? GetTopMostWindowHandle(), message, caption, buttons, icon, defaultButton, options);
        }

        private IWin32Window GetTopMostWindowHandle()
        {
            System.Windows.Window topMostWindow = mWindowManagementService.GetTopMostWindow();
            if (topMostWindow == null)
                return null;

            IWin32Window? win32Window = null;
            // The conversion runs through the invoker and its result comes back through the
            // captured local; if the delegate has not run by the time Invoke returns, null is
            // returned.
            mUIThreadInvoker.Invoke((Action)(() =>
            {
                win32Window = mWindowHelperService.GetWin32Window(topMostWindow);
            }));
            return win32Window;
        }

    }
}
