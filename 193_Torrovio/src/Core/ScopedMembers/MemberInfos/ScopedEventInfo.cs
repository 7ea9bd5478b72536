/*
 * Presents a named event on an owner component as an EventInfo that keeps its own multicast
 * delegate. AddEventHandler and RemoveEventHandler combine handlers into mEvent and ignore the
 * target. GetAddMethod and GetRemoveMethod point reflection callers at the same private AddEvent
 * and RemoveEvent. In runtime mode, the constructor subscribes to the scoped event service. Each
 * EventFired that carries this owner's id and this Name then invokes the stored handlers, and
 * Dispose ends that subscription. Outside runtime mode, this class never invokes the handlers.
 */
using System;
using System.Linq;
using System.Reflection;
using RaltaRix.DynamicMembers;
using RaltaRix.Design;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Core.ScopedMembers.MemberInfos
{
    public class ScopedEventInfo : EventInfo, IDynamicEventInfo, Torrovio.RaltaRix.ITorrovioMember, IDisposable
    {

        private bool mIsRuntime;
        /// <summary>
        /// Null until the first handler is added, and null again once the last one is removed.
        /// </summary>
        private Delegate mEvent;

        private readonly Type mOwnerType;
        private readonly ComponentIdentity mOwnerComponentId;
        private readonly Type mEventHandlerType;
        /// <summary>
        /// Held only in runtime mode and cleared by Dispose. Unsubscribing there is what stops the
        /// service's EventFired from keeping this object reachable.
        /// </summary>
        private IScopedEventService mScopedEventService;

        public ScopedEventInfo(string name, Type ownerType, ComponentIdentity ownerComponentId, Type eventHandlerType, IScopedEventService scopedEventService, bool isRuntime)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (ComponentIdentity.IsNullOrEmpty(ownerComponentId))
            {
                throw new ArgumentNullException(nameof(ownerComponentId));
            }

            Name = name;
            mOwnerType = ownerType ?? throw new ArgumentNullException(nameof(ownerType));
            mOwnerComponentId = ownerComponentId;
            mEventHandlerType = eventHandlerType ?? throw new ArgumentNullException(nameof(eventHandlerType));
            mIsRuntime = isRuntime;

            if (mIsRuntime)
            {
                // The service is required only when isRuntime is true; otherwise a null service is
                // accepted and never used.
                mScopedEventService = scopedEventService ?? throw new ArgumentNullException(nameof(scopedEventService));
                mScopedEventService.EventFired += ScopedEventService_EventFired;
            }
        }

        public void Dispose()
        {
            if (mScopedEventService != null && mIsRuntime)
            {
                mScopedEventService.EventFired -= this.ScopedEventService_EventFired;
                mScopedEventService = null;
            }
        }

        public override object[] GetCustomAttributes(bool inherit)
        {
            return Array.Empty<Attribute>();
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return Array.Empty<Attribute>();
        }

        public override MethodInfo GetAddMethod(bool nonPublic)
        {
            // Looked up by name on the runtime type, which returns the private AddEvent that
            // AddEventHandler also uses.
            return this.GetType().GetMethod("AddEvent", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        public override MethodInfo GetRemoveMethod(bool nonPublic)
        {
            return this.GetType().GetMethod("RemoveEvent", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        public override MethodInfo? GetRaiseMethod(bool nonPublic)
        {
            return null;
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return false;
        }

        public override string Name { get; }
        public override Type DeclaringType => mOwnerType;
        public override Type ReflectedType => mOwnerType;
        public override EventAttributes Attributes => EventAttributes.None;

        public Type EventHandlerType
        {
            get
            {
                return mEventHandlerType;
            }
        }

        public void AddEventHandler(object target, Delegate handler)
        {
            AddEvent(handler);
        }

        public void RemoveEventHandler(object target, Delegate handler)
        {
            RemoveEvent(handler);
        }

        private void AddEvent(Delegate value)
        {
            mEvent = Delegate.Combine(mEvent, value);
        }

        private void RemoveEvent(Delegate value)
        {
            // Delegate.Remove drops the last occurrence of the handler. A handler that is not in
            // the list leaves mEvent unchanged.
            mEvent = Delegate.Remove(mEvent, value);
        }

        private void ScopedEventService_EventFired(object sender, ScopedEventArgs e)
        {
            // Only proceed if we are the event being raised
            if (mOwnerComponentId.ToString() != e.OwnerId)
            {
                return;
            }

            // Both the owner id, as the text of mOwnerComponentId, and the event name must match
            // exactly and case-sensitively.
            if (Name != e.EventName)
            {
                return;
            }
            if (mEvent == null)
            {
                return;
            }

            // Distinct makes a handler added twice run only once per firing: adding h twice gives
            // the list [h, h], and Distinct reduces it to [h]. DynamicInvoke passes sender and
            // e.EventArgs, so each handler must take two matching parameters. An exception from
            // one handler surfaces wrapped and skips the handlers after it.
            foreach (var item in mEvent.GetInvocationList().Distinct())
            {
                item.DynamicInvoke(sender, e.EventArgs);
            }
        }
    }
}
