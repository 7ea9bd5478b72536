using System;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    /// <summary>
    /// Delegate to be called when a client diconnects
    /// </summary>
    /// <param name="serviceHwnd">The service hwnd for the service the client connected to</param>
    /// <param name="lastServiceRemoved">Whether or not this was the last service closed, of the browser
    /// adapter proxy</param>
    public delegate void ServiceDisconnectionDelegate(IntPtr serviceHwnd, bool lastServiceRemoved);
}
