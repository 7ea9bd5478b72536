using System;
using System.ComponentModel;

namespace RaltaRix.ApplicationFramework.StartMyDay
{
    /// <summary>
    /// An application StartMyDay starts.
    /// </summary>
    public class StartMyDayApplication
    {
    }

    /// <summary>
    /// The application an adapter has targeted.
    /// </summary>
    public class StartMyDayApplicationEventArgs : EventArgs
    {
    }

    /// <summary>
    /// An application placed by a desktop organize event.
    /// </summary>
    public class StartMyDayPositionSizeEventArgs : EventArgs
    {
    }

    /// <summary>
    /// An application about to be placed by a desktop organize event; the placing can be canceled.
    /// </summary>
    public class StartMyDayPositionSizeCancelEventArgs : CancelEventArgs
    {
    }
}
