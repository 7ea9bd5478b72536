using System;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    /// <summary>
    /// Gives the window that calls are answered to and events raised on: the last service registered with the
    /// synchronization (written from BrowserMessagingHostSynchronization, which implements it).
    /// </summary>
    public interface IResponseWindowHandleProvider
    {
        IntPtr GetActiveRegisteredService();
    }
}
