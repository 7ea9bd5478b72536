/*
 * Pairs a Windows Forms dialog outcome with the event configurations that go with it; both stay
 * settable after construction.
 */
using RaltaRix.Adapters.Design.Models;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Design.Service
{
    public class EventsConfigurationResult
    {
        /// <summary>
        /// Stores both arguments exactly as given, so a null sequence stays null.
        /// </summary>
        public EventsConfigurationResult(DialogResult result, IEnumerable<EventsConfigurationModel> eventsConfig)
        {
            this.Result = result;
            this.EventsConfig = eventsConfig;
        }

        public DialogResult Result { get; set; }
        public IEnumerable<EventsConfigurationModel> EventsConfig { get; set; }
    }
}
