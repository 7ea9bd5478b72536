/*
 * Wraps an HTML form element as a web control. It re-raises the element's submit and reset
 * notifications as cancelable Submitting and Resetting events, and exposes submit, reset and a few
 * form attributes. A DOM handler is hooked onto the element only while the matching event has a
 * subscriber. The add and remove accessors hand a hook or unhook callback to AddEventHandler or
 * RemoveEventHandler, and RegisterEvents and UnregisterEvents re-hook or unhook on the same
 * condition. Each OnX handler fires the managed event with a fresh CancelEventArgs and copies a
 * cancel back onto the element's arguments. Every member that touches the element calls
 * VerifyElement first.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

using RaltaRix.Design;
using RaltaRix.Diagnostics;
using Torrovio.Exceptions;
using RaltaRix.TypeManagement;
using Torrovio.RaltaRix;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.Controls
{
    [ObjectExplorerContainer(true, false)]
    [System.Drawing.ToolboxBitmap(typeof(Form), "Form.bmp")]
    [DesignerCategory( "Code" )]
    [ToolboxItem(false)]
    public class Form : WebControl
    {
        #region Fields

        /// <summary>
        /// Keys into the Events handler list. The same object is used by the accessors, by the
        /// Events lookup in RegisterEvents and UnregisterEvents, and by FireEvent.
        /// </summary>
        [EventName("Submitting")]
        protected static readonly Object SubmittingEvent = new Object();
        [EventName("Resetting")]
        protected static readonly Object ResettingEvent = new Object();

        #endregion Fields

        #region Events

        [RaltaRix.Adapters.ExpeditorPropertyDefinition("Submit")]
        [Synchronicity(RaltaRix.Design.Synchronicity.Asynchronous)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public event CancelEventHandler Submitting
        {
            add { 
                // The anonymous method hooks OnSubmitting onto the element. AddEventHandler
                // receives it and decides when it runs, so the element is not subscribed here
                // directly.
                AddEventHandler(SubmittingEvent, value, delegate()
                {
                    Element.FormSubmitted += new HtmlElementEventHandler(OnSubmitting);
                });
            }
            remove {
                // Mirror of the add accessor: the callback unhooks the same handler from
                // FormSubmitted.
                RemoveEventHandler(SubmittingEvent, value, delegate()
                {
                    Element.FormSubmitted -= new HtmlElementEventHandler(OnSubmitting);
                });
            }
        }

        [RaltaRix.Adapters.ExpeditorPropertyDefinition("Reset")]
        [Synchronicity(RaltaRix.Design.Synchronicity.Asynchronous)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public event CancelEventHandler Resetting
        {
            add {
                // Same pattern as Submitting, but it hooks OnResetting onto the element's
                // FormReset notification.
                AddEventHandler(ResettingEvent, value, delegate()
                {
                    Element.FormReset += new HtmlElementEventHandler(OnResetting);
                });
            }
            remove {
                RemoveEventHandler(ResettingEvent, value, delegate()
                {
                    Element.FormReset -= new HtmlElementEventHandler(OnResetting);
                });
            }
        }

        #endregion

        #region Constructors

        public Form(bool isTemporary)
            : base(isTemporary)
        {
        }

        public Form()
        {
        }

        #endregion Constructors

        #region base class overrides

        /// <summary>
        /// Restricts the target type to HtmlFormElement, the type that FormElement casts Element
        /// to.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(HtmlFormElement);
        }

        /// <summary>
        /// The base registration runs first. The form's DOM handlers are then hooked only for
        /// events that already have a subscriber in Events, which matches what the add accessors do
        /// for later subscriptions.
        /// </summary>
        protected override void RegisterEvents()
        {
            base.RegisterEvents();

            if (Events[SubmittingEvent] != null)
            {
                Element.FormSubmitted += new HtmlElementEventHandler(OnSubmitting);
            }

            if (Events[ResettingEvent] != null)
            {
                Element.FormReset += new HtmlElementEventHandler(OnResetting);
            }
        }

        /// <summary>
        /// Reverse order of RegisterEvents. The form's handlers are unhooked under the same
        /// subscriber test before the base unregisters its own.
        /// </summary>
        protected override void UnregisterEvents()
        {
            if (Events[SubmittingEvent] != null)
            {
                Element.FormSubmitted -= new HtmlElementEventHandler(OnSubmitting);
            }

            if (Events[ResettingEvent] != null)
            {
                Element.FormReset -= new HtmlElementEventHandler(OnResetting);
            }

            base.UnregisterEvents();
        }

        #endregion base class overrides

        #region Event Handlers

        /// <summary>
        /// Fires Submitting with a fresh, non-cancelled CancelEventArgs, then reads it right
        /// afterwards to feed a subscriber's cancel back to the element. If the element's args are
        /// already cancelled they are left alone, so no subscriber can undo an earlier cancel.
        /// Example: a handler sets Cancel to true, so args.Cancel and args.CancelBubble both become
        /// true; if no handler sets it, both are written as false.
        /// </summary>
        protected virtual void OnSubmitting(Object sender, HtmlElementEventArgs args)
        {
            CancelEventArgs canceler = new CancelEventArgs(false);

            FireEvent(SubmittingEvent, canceler);

            if (!args.Cancel)
            {
                args.CancelBubble = canceler.Cancel;
                args.Cancel = canceler.Cancel;
            }
        }

        /// <summary>
        /// Same flow as OnSubmitting, applied to the reset notification and the Resetting event.
        /// </summary>
        protected virtual void OnResetting(Object sender, HtmlElementEventArgs args)
        {
            CancelEventArgs canceler = new CancelEventArgs(false);

            FireEvent(ResettingEvent, canceler);

            if (!args.Cancel)
            {
                args.CancelBubble = canceler.Cancel;
                args.Cancel = canceler.Cancel;
            }
        }

        #endregion Event Handlers

        #region Methods

        [MemberVisibility(MemberVisibilityLevel.Public)]
        public void Submit()
        {
            // Checks the target before FormElement is dereferenced. FormElement is null when
            // Element is not an HtmlFormElement.
            VerifyElement();

            FormElement.Submit();
        }

        [MemberVisibility(MemberVisibilityLevel.Public)]
        public void Reset()
        {
            VerifyElement();

            FormElement.Reset();
        }

        #endregion Methods

        #region Properties

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        protected HtmlFormElement FormElement
        {
            // The as-cast yields null rather than throwing when Element is missing or of another
            // type.
            get { return Element as HtmlFormElement; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public String Action
        {
            get
            {
                VerifyElement();

                // A non-null Action is converted to a string; a null Action comes back as null.
                return FormElement.Action != null ? FormElement.Action.ToString() : null;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public FormMethod Method
        {
            get
            {
                VerifyElement();

                return FormElement.Method;
            }
            set
            {
                VerifyElement();

                FormElement.Method = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public String HtmlName
        {
            get
            {
                VerifyElement();

                return FormElement.Name;
            }
            set
            {
                VerifyElement();

                FormElement.Name = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public String HtmlTarget
        {
            get
            {
                VerifyElement();

                return FormElement.Target;
            }
            set
            {
                VerifyElement();

                FormElement.Target = value;
            }
        }

        /// <summary>
        /// Reports false unconditionally for forms.
        /// </summary>
        [Browsable(false)]
        public override bool CanModifyIsContainer
        {
            get
            {
                return false;
            }
        }
        #endregion Properties
    }
}
