using System;
using System.Linq;
using UIA = UIAutomationClient;
using Common = Torrovio.UIAutomation;
using RaltaRix;
using RaltaRix.Diagnostics;
using EventLog_TraceCategory = RaltaRix.Diagnostics.TraceCategory;

namespace Torrovio.UIAutomation.EventHandlers
{
    /// <summary>
    /// Delegate called when event notification received from UI Automation
    /// </summary>
    /// <param name="element">Element on which event occurred</param>
    /// <param name="eventArgs">Event description</param>
    internal delegate void EventFiredDelegate(UIA.IUIAutomationElement element, EventHandlerEventArgs eventArgs);
}
