/*
 * A user action derived from recorded events: the target element, timestamp, any changed value or
 * selection, and whether it causes a transition.
 */
using System;
using Newtonsoft.Json;
using UIAutomationClient;

namespace Torrovio.RASL.Design.Recording.Models
{
    public class UserAction
    {
        public int Id { get; set; }
        public string EventTypeName { get; set; }

        private UserEventType mEventType;
        public UserEventType EventType
        {
            get => mEventType;
            // Writing EventType also writes EventTypeName, but setting EventTypeName alone leaves
            // EventType unchanged.
            set
            {
                mEventType = value;
                EventTypeName = value.ToString();
            }
        }

        public string ValueIfChanged { get; set; }
        public string SelectionIfChanged { get; set; }
        public bool CausesTransition { get; set; }

        public DateTime TimeStamp { get; set; }

        public UIElement UIElement { get; set; }
        public UserAction()
        {
        }
    }
}
