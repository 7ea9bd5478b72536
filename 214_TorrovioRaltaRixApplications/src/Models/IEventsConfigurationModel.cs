/*
 * Settings describing a control type's events: an adapter flag, adapter event names per type, and
 * before/after event objects.
 */
using System.Collections.Generic;

namespace Torrovio.RaltaRix.Applications.Models
{
    public interface IEventsConfigurationModel
    {
        System.Type ControlType { get; set; }
        bool IsFromAdapter { get; set; }
        Dictionary<System.Type, string[]> AdapterEvents { get; set; }
        object EventsAfter { get; set; }
        object EventsBefore { get; set; }
    }
}
