namespace RaltaRix.Virtual.Interfaces
{
    using System;

    /// <summary>
    ///  Provides the RaltaRixXray Event Arguments
    /// </summary>
    public class XrayEventArgs : EventArgs
    {
        #region Declarations

        /// <summary>
        /// Gets The type of the event.
        /// </summary>
        /// <value>The type of the event.</value>
        private readonly string mEventType;
        /// <summary>
        /// Gets The event details.
        /// </summary>
        /// <value>The event details.</value>
        private readonly string mEventDetails;
        /// <summary>
        /// Gets The event time.
        /// </summary>
        /// <value>The event time.</value>
        private readonly string mEventTime;

        #endregion // Declarations

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="XrayEventArgs"/> class.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="eventDetails">The event details.</param>
        /// <param name="eventTime">The event time.</param>
        public XrayEventArgs(string eventType, string eventDetails, string eventTime)
        {
            // Arguments are stored as given, with no null or format check, so any of the three
            // values may be null or empty and listeners must allow for that.
            mEventType = eventType;
            mEventDetails = eventDetails;
            mEventTime = eventTime;
        }

        #endregion // Constructors
        #region Properties

        /// <summary>
        /// Gets The type of the event.
        /// </summary>
        /// <value>The type of the event.</value>
        public string EventType
        {
            // The fields are readonly and only set in the constructor, so a single instance can be
            // handed to several listeners without one changing what another sees.
            get { return mEventType; }
        }

        /// <summary>
        /// Gets The event details.
        /// </summary>
        /// <value>The event details.</value>
        public string EventDetails
        {
            get { return mEventDetails; }
        }

        /// <summary>
        /// Gets The event time.
        /// </summary>
        /// <value>The event time.</value>
        public string EventTime
        {
            // The time is kept as text rather than a DateTime, so listeners get it exactly as the
            // raiser formatted it and must parse it themselves to compare or sort.
            get { return mEventTime; }
        }
        #endregion // Properties
    }
}
