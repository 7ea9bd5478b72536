using System;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    /// <summary>
    /// Delegate to be called when a client connects, disconnects, fails etc
    /// </summary>
    /// <param name="serviceHwnd">The service hwnd for the service the client connected to</param>
    public delegate void ServiceConnectionDelegate(IntPtr serviceHwnd);
}
