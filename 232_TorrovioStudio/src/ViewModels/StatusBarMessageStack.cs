using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Studio.Models;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Studio.ViewModels
{
    /// <summary>
    /// Represents a stack of StatusBarMessage
    /// </summary>
    public class StatusBarMessageStack : Stack<StatusBarMessage>
    {
        /// <summary>
        /// Pushes a StatusBarMessage on the stack
        /// </summary>
        /// <param name="statusEvent"></param>
        public new void Push(StatusBarMessage statusEvent)
        {
            // Any non-Processing push first removes all Running, Debugging and Modal entries, so
            // at most one of them sits on the stack. Processing entries stay in their order.
            if (statusEvent.StatusMode != StatusMode.Processing)
            {
                RemoveEventsByStatusMode(new[] { StatusMode.Running, StatusMode.Debugging, StatusMode.Modal });

                // No need to push the event if we are stopping debugging or running
                if (statusEvent.StatusMode == StatusMode.None)
                {
                    return;
                }
            }

            // Push the message
            base.Push(statusEvent);
        }

        /// <summary>
        /// Removes all StatusBarMessages that has the same sessionId
        /// </summary>
        /// <param name="sessionId"></param>
        public void RemoveBySessionId(string sessionId)
        {
            if (string.IsNullOrWhiteSpace(sessionId) || Count == 0)
            {
                return;
            }

            // The enumeration runs from top to bottom. Reverse turns it bottom-first, so pushing
            // rebuilds the original order minus the removed session.
            var messages = this.Where((msg) => msg.SessionId != sessionId).Reverse().ToList();
            Clear();
            foreach(var message in messages)
            {
                // This goes through the Push above, so each remaining non-Processing entry again
                // removes Running, Debugging and Modal entries beneath it.
                this.Push(message);
            }
        }

        private void RemoveEventsByStatusMode(IEnumerable<StatusMode> modes)
        {
            if (Count == 0)
            {
                return;
            }
            // Reversed for the same bottom-first rebuild. base.Push is used so the filtering in
            // Push does not run again.
            var messages = this.Where(i => !modes.Contains(i.StatusMode)).Reverse().ToList();

            Clear();
            messages.ForEach(item => base.Push(item), false);
        }
    }
}
