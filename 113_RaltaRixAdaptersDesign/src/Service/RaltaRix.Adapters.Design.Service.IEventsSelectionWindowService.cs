/*
 * Contract for a selection window built from an EventsSelectionConfigModel that returns a sequence
 * of strings.
 */
using System.Collections.Generic;
using RaltaRix.Adapters.Design.Models;

namespace RaltaRix.Adapters.Design.Service
{
    public interface IEventsSelectionWindowService
    {
        IEnumerable<string> ShowWindow(EventsSelectionConfigModel configModel);
    }
}
