/*
 * Holds one notification's message, timed-close duration and user close callback.
 */
using System;

namespace Torrovio.Notifications.Models
{
    public class NotificationModel
    {
        public int ShowMilliseconds { get; set; }
        public String Message { get; set; }
        public Action ManualCloseAction { get; set; }

    }
}
