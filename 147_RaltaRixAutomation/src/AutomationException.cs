/*
 * Carries an automation failure together with the event link involved.
 */
using System;
using RaltaRix.Automation.Links;
using Torrovio.Exceptions;

namespace RaltaRix.Automation {
    [Serializable]
    public class AutomationException : BaseApplicationException {
        /// <summary>
        /// Set only by the four-argument constructor; the other constructors leave both links null.
        /// </summary>
        public EventLink EventLink { get; private set; }

        public EventLink ThrowingLink { get; set; }

        public AutomationException() {}

        public AutomationException(string message)
            : base(message) {}

        public AutomationException(string message, Exception innerException)
            : base(message, innerException) {}

        public AutomationException(string message, Exception innerException, EventLink eventLink)
            : base(message, innerException) {

            EventLink = eventLink;
            // Both links start out equal, but ThrowingLink stays publicly settable and can later
            // differ from EventLink.
            ThrowingLink = eventLink;
        }

    }
}
