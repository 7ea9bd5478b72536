using System;
using System.Collections.Generic;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using Torrovio.Applications.Recording.Models;

namespace Torrovio.Applications.Recording.Recorders;

/// <summary>
/// Represents the base definition of a recorder for a given target in a target application.
/// </summary>
public interface ITargetRecorder: IDisposable
{
   /// <summary>
   /// A collection of event names from the target (usually controls) to monitor.
   /// </summary>
   IEnumerable<string> MonitoredEvents { get; }

   /// <summary>
   /// Note that an event has occurred for a target that is currently being recorded.
   /// </summary>
   /// <param name="controlId">The recorded Id assigned to the target control.</param>
   /// <param name="targetData">The target that the event occurred on.</param>
   /// <param name="adapter">The adapter that the target is present on.</param>
   /// <param name="eventName">The name of the event (targets monitored events).</param>
   void NotifyEventFired(ComponentIdentity controlId, TargetData targetData, IWindowsAdapter adapter, string eventName);
}
