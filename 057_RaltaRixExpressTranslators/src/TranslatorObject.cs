/*
 * Exposes a control as a dynamic object: property reads and writes, method calls and indexing are
 * forwarded by member name to base-class helpers that act on Target. Enumeration calls the
 * target's own GetEnumerator and wraps the result. Subscribe registers event names and attaches
 * one handler to the target's DynamicEventFired, which Dispose removes. Every use of Target for
 * event wiring or raising holds mTargetLock as a reader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading;
using Torrovio.Remoting.ExpressTranslators;

namespace RaltaRix.ExpressTranslators
{
    // When a TranslatorObject controls a browser's DOM elements, TranslatorObjects will let JS script
    // easily call methods on DOM objects and access their properties. 
    public class TranslatorObject : BaseTranslatorObject, IEnumerable
    {
        /// <summary>
        /// Resolves MoveNext, Reset and Current at run time, so a returned object that is not an
        /// IEnumerator can still drive foreach.
        /// </summary>
        private class DynamicEnumerator : IEnumerator
        {
            private readonly dynamic mEnumerator;

            public DynamicEnumerator(object enumerator)
            {
                mEnumerator = enumerator;
            }

            public bool MoveNext()
            {
                return mEnumerator.MoveNext();
            }

            public void Reset()
            {
                mEnumerator.Reset();
            }

            public object Current => mEnumerator.Current;
        }
        
        // This definition just exists for compatibility with the OSA 
        // request for objects that can return item lists.
        public IEnumerator GetEnumerator()
        {
            var obj = InvokeMethod("GetEnumerator", null);
            // A null result makes enumeration throw rather than yield nothing.
            if (obj == null)
                throw new ApplicationException("Object does not implement IEnumerator");
            return new DynamicEnumerator(obj);
        }

        public TranslatorObject(IExpressVirtualControl target) : base(target)
        {
        }

        public TranslatorObject(IExpressVirtualControl target, ObjectInfo objectInfo) : base(target, objectInfo)
        {
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = GetProperty(binder.Name);
            // Returning true means the runtime binder never raises its own missing-member error;
            // the outcome is whatever GetProperty returns or throws.
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            SetProperty(binder.Name, value);
            return true;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = InvokeMethod(binder.Name, args);
            return true;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            result = GetIndexValue(indexes);
            return true;
        }

        bool mSubscribed;

        public event DynamicEventHandler EventFired;

        public void Subscribe(string eventName)
        {
            // SubscribeToEvent runs on every call, so each event name is registered, but the
            // target handler is attached only on the first call.
            SubscribeToEvent(eventName);
            if (mSubscribed)
                return;

            // The flag keeps repeated calls from adding ControlEventFired to the target more than
            // once.
            mSubscribed = true;
            mTargetLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                Target.DynamicEventFired += ControlEventFired;
            }
            finally
            {
                mTargetLock.ReleaseReaderLock();
            }
        }

        protected override BaseTranslatorObject CreateNewObject(ObjectInfo objectInfo)
        {
            return new TranslatorObject(Target, objectInfo);
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches only if a handler was attached and the target exists; clearing the flag
            // makes a second Dispose skip this step.
            if (disposing && mSubscribed && Target != null)
            {
                mTargetLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    Target.DynamicEventFired -= ControlEventFired;
                }
                finally
                {
                    mTargetLock.ReleaseReaderLock();
                }
                mSubscribed = false;
            }
            base.Dispose(disposing);
        }

        private void ControlEventFired(object sender, ExpressEventArgs e)
        {
            // With no listeners, no event args are built and no lock is taken.
            if (EventFired != null)
            {
                mTargetLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    // The args pair the target with the object info carried by the event, while
                    // the event name is passed separately.
                    var args = new TranslatorEventArgs(Target, e.ObjectInfo);
                    EventFired(this, e.EventName, args);
                }
                finally
                {
                    mTargetLock.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// EventFired passes this TranslatorObject as sender, then the event name and a
        /// TranslatorEventArgs.
        /// </summary>
        public delegate void DynamicEventHandler(object sender, string eventName, object args);
    }
}
