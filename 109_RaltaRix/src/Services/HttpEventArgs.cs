using System;

namespace RaltaRix.Services
{
    /// <summary>
    /// Data of an event that an <see cref="IHttpEventService"/> received over HTTP.
    /// </summary>
    public class HttpEventArgs : EventArgs
    {
    }
}
