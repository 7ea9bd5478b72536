using System;

namespace RaltaRix.Services
{
    /// <summary>
    /// Data of a <see cref="ProcessEventHandler"/> event about a monitored process.
    /// </summary>
    public class ProcessEventArgs : EventArgs
    {
    }
}
