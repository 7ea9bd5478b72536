using Torrovio.Studio.ViewModels;

namespace Torrovio.Studio.Models
{
    /// <summary>Represents a status bar message.</summary>
    public class StatusBarMessage
    {
        /// <summary>The empty status bar message event.</summary>
        /// <returns>The status bar message.</returns>
        public static StatusBarMessage Empty => mEmptyBarEvent ?? (mEmptyBarEvent = new StatusBarMessage());

        /// <summary>
        /// Backing field for Empty, created on first read and then shared. All properties are
        /// get-only, so no holder can alter the shared instance.
        /// </summary>
        private static StatusBarMessage mEmptyBarEvent;

        /// <summary>Initializes a new instance of the Torrovio.Studio.Models.StatusBarMessage class.</summary>
        public StatusBarMessage()
            : this(null, null, StatusMode.None, false)
        {
        }

        /// <summary>Initializes a new instance of the Torrovio.Studio.Models.StatusBarMessage class.</summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="message">The message.</param>
        /// <param name="statusMode">The status mode.</param>
        /// <param name="showIndicator">true to show indicator.</param>
        public StatusBarMessage(string sessionId, string message, StatusMode statusMode, bool showIndicator)
        {
            // Initialize
            this.SessionId = sessionId;
            // Values are set only here. The parameterless constructor yields a null session id and
            // message, StatusMode.None and no indicator.
            this.Message = message;
            this.ShowIndicator = showIndicator;
            this.StatusMode = statusMode;
        }

        /// <summary>Gets the session identifier.</summary>
        /// <value>The session identifier.</value>
        public string SessionId { get; }

        /// <summary>Gets the message.</summary>
        /// <value>The message.</value>
        public string Message { get; }

        /// <summary>Gets a value indicating whether the show indicator.</summary>
        /// <value>true if show indicator, false if not.</value>
        public bool ShowIndicator { get; }

        /// <summary>Gets the status mode.</summary>
        /// <value>The status mode.</value>
        public StatusMode StatusMode { get; }
    }
}
