/*
 * Message with optional text: the parameterless constructor leaves Message null, while the other
 * constructor rejects null, empty or whitespace text.
 */
using System;

namespace Torrovio.Design.Messages
{
    public class BuddyViewModelClosedMessage
    {
        public BuddyViewModelClosedMessage()
        {
        }

        public BuddyViewModelClosedMessage(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                throw new ArgumentNullException(nameof(message));
            }

            Message = message;
        }

        public string Message { get; }
    }
}
