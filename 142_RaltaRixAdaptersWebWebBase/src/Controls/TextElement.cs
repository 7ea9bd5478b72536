/*
 * Wraps a plain HTML text element and exposes two change events. TextChanged is hooked to
 * ControlTarget, and TextChanged2 to the element viewed as a VirtualHtmlTextElementTarget.
 * Handlers are stored in the inherited Events list under per-event keys. Each accessor hands
 * AddEventHandler or RemoveEventHandler a delegate that attaches or detaches this control's own
 * handler on the target. RegisterEvents and UnregisterEvents add or drop the TextChanged2 hook
 * depending on whether that list holds any handlers, and OnTextChanged2 forwards notifications
 * through FireEventAsynchronously.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RaltaRix;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using Torrovio.RaltaRix;

namespace RaltaRix.Adapters.Web.WebBase.Controls;

public class TextElement : WebControl
{
        #region Events
        /// <summary>
        /// Key of the TextChanged2 event.
        /// </summary>
        protected static readonly object TextChanged2Event = new object();

        /// <summary>
        /// Occurs when the text in the control is changed.
        /// </summary>
        [Description("Occurs when the text in the control is changed.")]
        [Category("Property Changed")]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public override event EventHandler TextChanged
        {
            add
            {
                // The handler is stored under TextChangedEvent, and the hook step is passed as a
                // MethodInvoker rather than run here.
                AddEventHandler(TextChangedEvent, value,
                   new MethodInvoker(delegate
                   {
                       ControlTarget.TextChanged += OnTextChanged;
                   }));
            }
            remove
            {
                RemoveEventHandler(TextChangedEvent, value,
                  new MethodInvoker(delegate
                  {
                      ControlTarget.TextChanged -= OnTextChanged;
                  }));
            }
        }

        /// <summary>
        /// Occurs when the text in the control is changed.
        /// </summary>
        [Description("Occurs when the text in the control is changed.")]
        [Category("Property Changed")]
        [MemberVisibility(MemberVisibilityLevel.LowLevel)]
        [MemberAlias("TextChanged")]
        public virtual event EventHandler TextChanged2
        {
            add
            {
                AddEventHandler(TextChanged2Event, value,
                   new MethodInvoker(delegate
                   {
                       // TextItemElement is null when Element is not a
                       // VirtualHtmlTextElementTarget, and running this delegate then throws
                       // NullReferenceException.
                       TextItemElement.TextChanged2 += OnTextChanged2;
                   }));
            }
            remove
            {
                RemoveEventHandler(TextChanged2Event, value,
                  new MethodInvoker(delegate
                  {
                      TextItemElement.TextChanged2 -= OnTextChanged2;
                  }));
            }
        }

        #endregion
        protected override System.Type GetAllowedTargetType()
        {
            return typeof(IHtmlTextElementTarget);
        }
        #region Internal Members

        /// <summary>
        /// Gets the text element target.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        protected VirtualHtmlTextElementTarget TextItemElement
        {
            get { return Element as VirtualHtmlTextElementTarget; }
        }

        /// <summary>
        /// Handles the text changed2 event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="args">The arguments</param>
        protected virtual void OnTextChanged2(object sender, EventArgs args)
        {
            // Raises the handlers stored under TextChanged2Event and passes the target's args
            // through unchanged.
            FireEventAsynchronously(TextChanged2Event, args);
        }
        #endregion
        /// <summary>
        /// Registers the control events.
        /// </summary>
        protected override void RegisterEvents()
        {
            // The base hooks go first and the TextChanged2 hook is added after; UnregisterEvents
            // undoes them in reverse order.
            base.RegisterEvents();
            EventHandlerList events = Events;
            // The target is hooked only when at least one TextChanged2 handler is stored, so a
            // control with no subscribers adds no listener.
            if (events[TextChanged2Event] != null)
            {
                TextItemElement.TextChanged2 += OnTextChanged2;
            }
        }
        /// <summary>
        /// Unregisters the control events.
        /// </summary>
        protected override void UnregisterEvents()
        {
            EventHandlerList events = Events;
            if (events[TextChanged2Event] != null)
            {
                // Mirrors the check in RegisterEvents, so the handler is removed under the same
                // condition in which it was added.
                TextItemElement.TextChanged2 -= OnTextChanged2;
            }
            base.UnregisterEvents();
        }
}
