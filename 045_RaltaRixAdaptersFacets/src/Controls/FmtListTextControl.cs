/*
 * Re-exposes the FmtListTextTarget's ChildrenUpdating and ChildrenUpdated notifications as events
 * on this grid control. Handlers are stored in the base event list under static key objects. Each
 * accessor also passes the base helper a delegate that hooks or unhooks the target's matching
 * event. RegisterEvents and UnregisterEvents re-hook or unhook the target only for events that
 * currently have handlers. Target notifications are re-raised through FireEventAsynchronously.
 */
using System;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Facets.Targets;

namespace RaltaRix.Adapters.Facets.Controls
{
    public class FmtListTextControl : Grid
    {
    #region -------------------- Properties --------------------

        /// <summary>
        /// The as cast yields null when the control target is not an FmtListTextTarget.
        /// </summary>
        private FmtListTextTarget ListTextTarget => ControlTarget as FmtListTextTarget;

    #endregion

    #region -------------------- Constructor --------------------

    #endregion

    #region -------------------- Methods --------------------

        protected override void RegisterEvents()
        {
            base.RegisterEvents();

            var events = Events;
            // Hooks only the target events that have at least one handler stored in Events, so
            // unused events stay unsubscribed on the target.
            if (events[ChildrenUpdatingEvent] != null) ListTextTarget.ChildrenUpdating += OnChildrenUpdating;
            if (events[ChildrenUpdatedEvent] != null) ListTextTarget.ChildrenUpdated += OnChildrenUpdated;
        }

        protected override void UnregisterEvents()
        {
            base.UnregisterEvents();

            var events = Events;
            // Mirrors RegisterEvents: only events with stored handlers are unhooked.
            if (events[ChildrenUpdatingEvent] != null) ListTextTarget.ChildrenUpdating -= OnChildrenUpdating;
            if (events[ChildrenUpdatedEvent] != null) ListTextTarget.ChildrenUpdated -= OnChildrenUpdated;
        }

        protected void OnChildrenUpdating(object sender, EventArgs args)
        {
            // The target's sender is not forwarded; only the args are passed on.
            FireEventAsynchronously(ChildrenUpdatingEvent, args);
        }

        protected void OnChildrenUpdated(object sender, EventArgs args)
        {
            FireEventAsynchronously(ChildrenUpdatedEvent, args);
        }

    #endregion

    #region -------------------- Events --------------------

        /// <summary>
        /// The key is compared by reference in the Events list, so each event needs its own object
        /// instance.
        /// </summary>
        protected static readonly object ChildrenUpdatingEvent = new object();
        public event EventHandler ChildrenUpdating
        {
            add
            {
                // The handler is stored under the key, and the delegate attaches
                // OnChildrenUpdating to the target event.
                AddEventHandler(ChildrenUpdatingEvent, value, delegate { ListTextTarget.ChildrenUpdating += OnChildrenUpdating; });
            }
            remove
            {
                RemoveEventHandler(ChildrenUpdatingEvent, value, delegate { ListTextTarget.ChildrenUpdating -= OnChildrenUpdating; });
            }
        }

        protected static readonly object ChildrenUpdatedEvent = new object();
        public event EventHandler ChildrenUpdated
        {
            add
            {
                AddEventHandler(ChildrenUpdatedEvent, value, delegate { ListTextTarget.ChildrenUpdated += OnChildrenUpdated; });
            }
            remove
            {
                RemoveEventHandler(ChildrenUpdatedEvent, value, delegate { ListTextTarget.ChildrenUpdated -= OnChildrenUpdated; });
            }
        }

    #endregion
    }
}
