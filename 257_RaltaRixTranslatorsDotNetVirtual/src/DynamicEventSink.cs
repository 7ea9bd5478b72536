/*
 * Forwards a .NET event, found by reflection on a live object, to the remote side. The constructor
 * finds a public instance event by name, binds it to HandleEvent and subscribes at once, while
 * holding the source object only through a WeakReference. Each firing packs the sender and the
 * public properties of the event args into a dictionary, turns that into ObjectInfo and JSON, and
 * throws "DiscoveredEventFired" through the translator for ControlUri. Callers maintain RefCount
 * and call StopListening, which detaches the handler if the source is still alive.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Torrovio.Interop;
using Torrovio.Remoting;
using Torrovio.Remoting.ExpressTranslators;
using RaltaRix.Virtual.Interfaces;
using Newtonsoft.Json;

namespace RaltaRix.Translators.DotNet.Virtual
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    public class DynamicEventSink
    {
        #region Fields
        private readonly BaseDotNetTranslator mTranslator;
        private readonly Delegate mHandler;
        /// <summary>
        /// The reference is weak so the sink does not extend the source's lifetime; the source,
        /// however, keeps the sink alive through mHandler for as long as the handler stays
        /// attached.
        /// </summary>
        private readonly WeakReference mInstance;
        private readonly EventInfo mEventInfo;
        #endregion

        #region Properties
        /// <summary>
        /// The count is only adjusted here; nothing in this class acts when it reaches zero, so
        /// callers decide when to call StopListening.
        /// </summary>
        public int RefCount { get; private set; }
        public ObjectUri ControlUri { get; }
        public ulong ObjectHandle { get; }
        public string EventName { get; }
        #endregion

        public DynamicEventSink(BaseDotNetTranslator translator, ObjectUri controlUri, ulong objectHandle, string eventName, object instance)
        {
            if (translator == null) throw new ArgumentNullException("translator");
            // An empty event name is also rejected with ArgumentNullException, not
            // ArgumentException.
            if (String.IsNullOrEmpty(eventName)) throw new ArgumentNullException("eventName");
            if (instance == null) throw new ArgumentNullException("instance");

            ControlUri = controlUri;
            EventName = eventName;
            ObjectHandle = objectHandle;

            mInstance = new WeakReference(instance);
            mTranslator = translator;

            // Only public instance events are found; a static or non-public event of that name
            // gives null, and then the constructor throws.
            mEventInfo = instance.GetType().GetEvent(eventName, BindingFlags.Instance | BindingFlags.Public);
            if (mEventInfo == null)
                throw new ApplicationException("Could not find event named: '" + eventName + "'");

            //register a event handler for the event
            MethodInfo methodInfo = GetType().GetMethod("HandleEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            // CreateDelegate needs the event's handler type to accept arguments compatible with
            // (object, EventArgs); an event whose delegate has another shape makes this call throw
            // ArgumentException.
            mHandler = Delegate.CreateDelegate(mEventInfo.EventHandlerType, this, methodInfo);
            mEventInfo.AddEventHandler(instance, mHandler);
        }

        public void AddReference()
        {
            RefCount++;
        }

        public void RemoveReference()
        {
            RefCount--;
        }

        /// <summary>
        /// Stops listening for the given event
        /// </summary>
        public void StopListening()
        {
            if (mInstance.IsAlive)
            {
                ScoutInterop.Trace(TraceSource.None, TraceLevel.Info,
                    $"{nameof(DynamicEventSink)}.{nameof(StopListening)}: Removing handler for {EventName} event");
                mEventInfo.RemoveEventHandler(mInstance.Target, mHandler);
            }
            else
            {
                ScoutInterop.Trace(TraceSource.None, TraceLevel.Verbose, "DynamicEventSink.StopListening: Object has been garbage collected");
            }
        }

        private void HandleEvent(object sender, EventArgs e)
        {
            try
            {
                ScoutInterop.Trace(TraceSource.None, TraceLevel.Info,
                    $"{nameof(DynamicEventSink)}.{nameof(HandleEvent)}() Throwing discovered event. Event: '{EventName}' ObjectUri: '{ControlUri}");
                Dictionary<string, object> o = new Dictionary<string, object>();
                o.Add("Sender", sender);

                foreach (PropertyInfo p in e.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    object v = p.GetValue(e, null);
                    // Public properties of the event args are added by name after "Sender". If the
                    // args type has its own Sender property, Add throws a duplicate-key
                    // ArgumentException, which the catch below traces.
                    o.Add(p.Name, v);
                }

                // ObjectInfo is built from the whole dictionary, so the sender and each property
                // become entries of one object tied to ControlUri.Id.
                ObjectInfo objectInfo = mTranslator.CreateObjectInfo(o.GetType(), o, ControlUri.Id, false);
                ExpressEventArgs expressEvtArgs = new ExpressEventArgs(EventName, ObjectHandle, objectInfo);
                var args = JsonConvert.SerializeObject(expressEvtArgs);

                mTranslator.ThrowEvent(ControlUri.Id, "DiscoveredEventFired", args);

                ITestableEvent testableEvent = null;

                // If the source has been collected, only the test hook is skipped; the remote
                // event above has already been thrown.
                if (mInstance.IsAlive)
                {
                    testableEvent = mInstance.Target as ITestableEvent;
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.None, TraceLevel.Verbose, "DynamicEventSink.HandleEvent: Object has been garbage collected");
                }

                if (testableEvent != null && testableEvent.FiredDelegate != null)
                {
                    testableEvent.FiredDelegate(ObjectHandle, mEventInfo.Name, expressEvtArgs);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are traced and not rethrown, so a failure here never propagates into
                // the code that raised the original event.
                ScoutInterop.TraceException(TraceSource.None, ex);
            }
        }
    }
}
