using System;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// ShowIndicator event arguments.
    /// </summary>
    public class IndicatorEventArgs : EventArgs
    {
        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="message">The message to show.</param>
        /// <param name="blocking">True when the indicator blocks the user.</param>
        /// <param name="sessionId">The id of the group the message belongs to.</param>
        public IndicatorEventArgs(string message, bool blocking, string sessionId)
        {
            Message = message;
            Blocking = blocking;
            SessionId = sessionId;
        }

        /// <summary>
        /// The message to show.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// True when the indicator blocks the user.
        /// </summary>
        public bool Blocking { get; }

        /// <summary>
        /// The id of the group the message belongs to.
        /// </summary>
        public string SessionId { get; }
    }

    public delegate void ClearIndicatorEventHandler(object sender, ClearIndicatorEventArgs args);
}
