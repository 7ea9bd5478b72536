/*
 * Closes top-level windows given by handle, optionally forcing, and reports success.
 */
using System;

namespace RaltaRix.Adapters.Windows
{
    public interface IWindowCloser
    {
        bool CloseTopLevelWindows(IntPtr[] windows, bool force);
    }
}
