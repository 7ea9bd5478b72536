/*
 * Plain data carrier for an event-selection view: control type, header, two adapter flags and
 * three sequences of event names, with no checks between them.
 */
using System;
using System.Collections.Generic;

namespace RaltaRix.Adapters.Design.Models
{
    public class EventsSelectionConfigModel
    {
        public Type ControlType { get; set; }
        public string Header { get; set; }
        public bool IsFromAdapter { get; set; }
        public bool UseAdapterSettings { get; set; }
        public IEnumerable<string> AdapterEvents { get; set; }
        public IEnumerable<string> AvailableEvents { get; set; }
        public IEnumerable<string> SelectedEvents { get; set; }     
    }
}
