using System;

namespace RaltaRix.ApplicationFramework.StartMyDay
{
    /// <summary>
    /// An adapter whose application StartMyDay can start.
    /// </summary>
    public interface IStartMyDayAdapter
    {
        /// <summary>How StartMyDay treats the application of the adapter.</summary>
        StartOptions StartMyDay { get; set; }

        /// <summary>Raised when StartMyDay has changed.</summary>
        event EventHandler<StartMyDayChangedEventArgs> StartMyDayChanged;
    }

    /// <summary>
    /// The StartMyDay option an adapter had before it changed.
    /// </summary>
    public class StartMyDayChangedEventArgs : EventArgs
    {
        public StartMyDayChangedEventArgs(StartOptions oldValue)
        {
            OldValue = oldValue;
        }

        public StartOptions OldValue { get; }
    }
}
