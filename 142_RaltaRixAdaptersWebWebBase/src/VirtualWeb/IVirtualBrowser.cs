using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// The browser: its windows and tabs (by window id, or by handle for legacy tabs), its documents (by broker id), navigation and the queue of blocking dialogs.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualBrowser : IVirtualControl
    {
        void Navigate(ref ObjectUri o, string url, int windowId);
        string GetExtensionVersion(ref ObjectUri o);
        void CloseBrowser(ref ObjectUri o);
        void ActivateBrowserTab(ref ObjectUri o, ulong brokerId);
        void CloseBrowserTab(ref ObjectUri o, ulong brokerId);
        void ActivateLegacyBrowserTab(ref ObjectUri o, string tabHandle);
        void CloseLegacyBrowserTab(ref ObjectUri o, string tabHandle);
        int GetActiveDocumentForWindow(ref ObjectUri o, int windowId);
        int GetDocumentOwnerWindowId(ref ObjectUri o, ulong brokerId);
        int[] GetUnresponsiveTopLevelDocuments(ref ObjectUri o, int timeout);
        string GetWindowDescriptorJson(ref ObjectUri o, int windowId);
        void SetWaitForResponse(ref ObjectUri o, ulong brokerId, bool wait);
        void EnableBlockingDialogQueue(ref ObjectUri o, bool enable);
        string DequeueBlockingDialog(ref ObjectUri o, bool isPrintDialogExpected);
    }
}
