/*
 * Hooks a target container so that each newly created target with recorders gets one-shot
 * Initialized and Disposed handlers. SubscribeTargetEvents must run first: it stores the adapter
 * event handler that every later proxy subscription receives, and it attaches to TargetCreated.
 * When a target initializes, a virtual object that is already attached, or whose adapter has x-ray
 * vision enabled, gets an event proxy for each event its recorders monitor. Other virtual objects
 * wait for a one-shot Attached event. On disposal, all three handlers are unhooked and each
 * monitored event is unsubscribed again.
 */
using System;
using System.Linq;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Events;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Xray;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Applications.Recording.Recorders;

using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Applications.Recording.Services
{
    /// <summary>
    /// Dispatch events from target host to recorders.
    /// </summary>
    [Service(typeof(IRecorderEventSubscriber), ServiceType = ServiceType.RaltaRixLibrary,
        SupportedContainers = SupportedContainers.Add_In_AND_RaltaRixLibrary)]
    public class RecorderEventSubscriber : IRecorderEventSubscriber
    {
        /// <summary>
        /// Set by SubscribeTargetEvents and passed to every proxy subscription. A later call
        /// replaces it for all subscriptions made after that.
        /// </summary>
        private IAdapterEventHandler? mEventHandler;

        private readonly IRecorderDictionary mRecorderDictionary;
        private readonly IEventProxyProvider mEventProxyProvider;
        private readonly ILogger mLogger;

        /// <summary>
        /// Only stores the dependencies. Nothing is hooked until SubscribeTargetEvents runs.
        /// </summary>
        public RecorderEventSubscriber(IRecorderDictionary recorderDictionary, 
                                       IEventProxyProvider eventProxyProvider,
                                       ILogger logger)
        {
            mRecorderDictionary = recorderDictionary;
            mEventProxyProvider = eventProxyProvider;
            mLogger = logger;
        }

        /// <summary>
        /// Record events coming from our hosts into mEventHandler
        /// The host's adapter will do the subscribing to individual methods using the
        /// ISemanticTargetHost.TargetCreated event, which will pass any newly-created targets
        /// to us, which we then tell the host to subscribe to additional events as what
        /// is set up in the Recorders.Config per target type. This is done to "selectively"
        /// add event monitoring for a target instead of just having the Host monitor for
        /// all events which can amount to thousands and have a performance hit.
        /// But we do it in a way that will watch for many events for opinionated targets.
        /// </summary>
        /// <param name="eventHandler">Our Domuments CurrentEventHandler NOT our app's IEventHandler
        /// which is kind of confusing.</param>
        public void SubscribeTargetEvents(IAdapterEventHandler eventHandler, IWindowsAdapter adapter)
        {
            if (eventHandler == null)
            {
                throw new ArgumentNullException(nameof(eventHandler));
            }

            if (adapter == null)
            {
                throw new ArgumentNullException(nameof(adapter));
            }

            mEventHandler = eventHandler;

            // Each call adds one more TargetCreated handler, so subscribing twice to the same
            // container makes every created target handled twice.
            var container = adapter.Site.GetService<ITargetContainer>(true);
            container.TargetCreated += HandleTargetCreatedEvent;
        }

        /// <summary>
        /// Reverse of subscribing
        /// </summary>
        public void UnsubscribeTargetEvents(IWindowsAdapter adapter)
        {
            if (adapter == null)
            {
                throw new ArgumentNullException(nameof(adapter));
            }

            // The null-conditional on Site lets this run even when the adapter no longer has a
            // site. Targets that were already hooked keep their own handlers until they initialize
            // or are disposed.
            var container = adapter.Site?.GetService<ITargetContainer>(true);
            if (container != null)
            {
                container.TargetCreated -= HandleTargetCreatedEvent;
            }
        }

        #region Private

        #region Event Handlers

        private void HandleTargetCreatedEvent(object sender, TargetEventArgs args)
        {
            // Events that carry no target are ignored.
            if (args?.Target == null)
            {
                return;
            }

            System.Diagnostics.Trace.WriteLine(
                $"**HandleTargetCreatedEvent: {args.Target} {args.Target.GetType()}");

            // We only need to monitor Attached or Disabled if there is a recorder for it.
            if (mRecorderDictionary.IsRecordable(args.Target.GetType()))
            {
                // Only recordable types are hooked, so targets with no recorder anywhere in their
                // class chain cost nothing further.
                args.Target.Initialized += HandleTargetInitializedEvent;
                args.Target.Disposed += HandleTargetDisposedEvent;
            }
        }

        /// <summary>
        /// Host calls this when Host.Initialize is called on a target
        /// </summary>
        private void HandleTargetInitializedEvent(object sender, EventArgs e)
        {
            // These handlers are attached only to ITarget instances, so any other sender is
            // treated as a wiring error and thrown.
            var target = sender as ITarget
                ?? throw new ApplicationException("RecorderEventSubscriber.HandleTargetInitializedEvent received an invalid target.");

            System.Diagnostics.Trace.WriteLine(
                $"**HandleTargetInitializedEvent: {target} {target.GetType()}");

            try
            {
                // Find recorders for target
                var recorders = mRecorderDictionary.GetRecorders(target.GetType()).ToList();

                // Recorders are looked up by runtime type, matching the IsRecordable check made at
                // creation. Targets that are not IVirtualObject start no monitoring on this path.
                if (recorders.Any())
                {
                    // If it is a virtual object and we have xray enabled or it's already attached, start monitoring
                    if ((target as IVirtualObject) is IVirtualObject vo)
                    {
                        // vo.Adapter is cast directly to IXrayHost. With x-ray vision on, or when
                        // the target is already attached, proxies are created now. Otherwise an
                        // Attached handler defers them until attachment.
                        if (((IXrayHost)vo.Adapter).EnableXrayVision || target.IsAttached)
                        {
                            StartMonitoringEvents(target, recorders);
                        }
                        else
                        {
                            // We could ask it to immediately attach (if it isn't attached but could be attached)
                            // but that could interfere with other targets that want to attach so just wait.
                            target.Attached += HandleTargetAttachedEvent;
                        }
                    }
                }
            }
            finally
            {
                // Runs whether or not monitoring started, so Initialized and Disposed reach this
                // subscriber at most once per target. Only the Attached handler can still be
                // pending afterwards.
                target.Initialized -= HandleTargetInitializedEvent;
                target.Disposed -= HandleTargetDisposedEvent;
            }
        }

        /// <summary>
        /// Host calls this when AttachWhenVisible is called on a target after attaching.
        /// </summary>
        /// <remarks>This is only done for virtual objects for now</remarks>
        private void HandleTargetAttachedEvent(object sender, EventArgs e)
        {
            // Same sender rule as the Initialized handler: only ITarget senders are expected.
            var target = sender as ITarget
                ?? throw new ApplicationException("RecorderEventSubscriber.HandleTargetInitializedEvent received an invalid target.");

            System.Diagnostics.Trace.WriteLine($"**HandleTargetAttachedEvent: {target} {target.GetType()}");

            try
            {
                // Find recorders for target
                var recorders = mRecorderDictionary.GetRecorders(target.GetType()).ToList();
                if (recorders.Any())
                {
                    // Start monitoring for recorder events
                    StartMonitoringEvents(target, recorders);
                }
            }
            finally
            {
                // One-shot: removed even when there are no recorders or a subscription throws.
                target.Attached -= HandleTargetAttachedEvent;
            }
        }

        private void HandleTargetDisposedEvent(object sender, EventArgs e)
        {
            var target = sender as ITarget
                ?? throw new ApplicationException("RecorderEventSubscriber.HandleTargetDisposedEvent received an invalid target.");

            System.Diagnostics.Trace.WriteLine($"**HandleTargetDisposedEvent: {target} {target.GetType()}");

            // Removing a handler that was never added, or was already removed, does nothing, so
            // all three are dropped unconditionally.
            target.Initialized -= HandleTargetInitializedEvent;
            target.Disposed -= HandleTargetDisposedEvent;
            target.Attached -= HandleTargetAttachedEvent;

            // Unsubscribes every monitored event of every recorder, whether or not it was actually
            // subscribed.
            StopMonitoringEvents(target);
        }
        #endregion Event Handlers

        private void StopMonitoringEvents(ITarget target)
        {
            System.Diagnostics.Trace.WriteLine($"**StopMonitoringEvents: {target} {target.GetType()}");

            // Uses the same lookup as at subscription time, so the same event names that were
            // added are removed.
            var recorders = mRecorderDictionary.GetRecorders(target.GetType()).ToList();
            foreach (var recorder in recorders)
            {
                UnsubscribeFromEvents(target, recorder.MonitoredEvents);
            }
        }

        // Subscribe to events for the target, using the on-demand/dynamic proxy event creator mechanism.
        // This mechanism incurs the overhead of reflection only when given events are actually subscribed.
        // The standard host/adapter event subscription creates the event for ALL host target methods which
        // is lower overhead per event, but way worse for a few target methods for the entire host.
        private void StartMonitoringEvents(ITarget target, System.Collections.Generic.IEnumerable<ITargetRecorder> recorders)
        {
            System.Diagnostics.Trace.WriteLine($"**StartMonitoringEvents: {target} {target.GetType()}");

            // Recorders are processed in the order the lookup returned them.
            foreach (var recorder in recorders)
            {
                SubscribeToEvents(target, recorder);
            }

            System.Diagnostics.Trace.WriteLine($"**StartMonitoringEvents (complete): {target} {target.GetType()}");
        }

        /// <summary>
        /// Subscribe to a host event
        /// </summary>
        /// <remarks>
        /// We are creating a master handler in Host.CurrentEventHandlers and after that we just need to have
        /// the host create additional proxies and subscribe it.
        /// </remarks>
        private void SubscribeToEvents(ITarget target, ITargetRecorder recorder)
        {
            // MonitoredEvents is materialized once, so the log line and the loop see the same
            // names.
            var events = recorder.MonitoredEvents.ToList();

            mLogger.LogDebug<RecorderEventSubscriber>(IntegrationLoggerConsts.RECORDING,
                $"{nameof(RecorderEventSubscriber)}.{nameof(SubscribeToEvents)} - " +
                $"Subscribe to events Target: {target} Events: {string.Join(",", events)} Recorder: {recorder.GetType().Name}");

            foreach (var eventName in events)
            {
                //Verbose
                System.Diagnostics.Trace.WriteLine($"**SubscribeToEvents: {target} {target.GetType()} {eventName}");

                // Each event name gets its own proxy routed to the stored adapter event handler.
                // That handler is always set here, because these paths are only reachable after
                // SubscribeTargetEvents.
                mEventProxyProvider.SubscribeToEvent(target, eventName, mEventHandler);
            }
        }

        private void UnsubscribeFromEvents(ITarget target, System.Collections.Generic.IEnumerable<string> eventNames)
        {
            // The try wraps the whole loop, so an exception from one name also skips the remaining
            // names of this recorder.
            try
            {
                foreach (var eventName in eventNames)
                {
                    mEventProxyProvider.UnsubscribeFromEvent(target, eventName);
                }
            }
            catch
            {
                // Quietly fail because otherwise end-of-app gets an exception.
            }
        }
        #endregion Private
    }
}
