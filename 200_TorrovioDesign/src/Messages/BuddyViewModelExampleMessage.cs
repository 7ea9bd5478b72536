/*
 * Message that wraps required text. Null or empty input throws ArgumentNullException, but
 * whitespace-only text is accepted.
 */
using System;

namespace Torrovio.Design.Messages
{
    public class BuddyViewModelExampleMessage
    {
        public BuddyViewModelExampleMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentNullException(nameof(message));
            }

            Message = message;
        }

        public string Message { get; }
    }
}
