/*
 * Form target that adds events for maximizing, minimizing and restoring, grouped under the Form
 * event name.
 */
using System;

namespace RaltaRix.Adapters.Targets
{
    [NormalizedEventsName("Form")]
    public interface IFormTarget : IFormBaseTarget
    {
        event EventHandler Maximized;
        event EventHandler Minimized;
        event EventHandler Restored;
    }
}
