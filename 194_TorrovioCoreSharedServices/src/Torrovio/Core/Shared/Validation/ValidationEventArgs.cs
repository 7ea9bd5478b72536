using System;

namespace Torrovio.Core.Shared.Validation
{
    /// <summary>
    /// One validation message raised through <see cref="IInputValidationProvider.MessageReceived"/>: what kind it
    /// is, whether it is added or removed, and the property it is for.
    /// </summary>
    public class ValidationEventArgs : EventArgs
    {
        public ValidationEventArgs(ValidationEventType eventType, ValidationEventActionType actionType, string propertyName, string message)
        {
            EventType = eventType;
            ActionType = actionType;
            PropertyName = propertyName;
            Message = message;
        }

        public ValidationEventType EventType { get; }

        public ValidationEventActionType ActionType { get; }

        /// <summary>
        /// The property the message is for; null when it is for the whole view model.
        /// </summary>
        public string PropertyName { get; }

        public string Message { get; }
    }
}
