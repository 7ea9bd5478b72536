/*
 * Wraps one HTML form on a page so an automation can read and change its action, method, name and
 * target, and can submit or reset it. Each public member first calls VerifyElement and then
 * forwards to FormElement, which reads the attached Element as an IHtmlFormElementTarget.
 * GetAllowedTargetType names that interface as the target type this control accepts. The
 * Submitting and Resetting events keep their handlers in the base class's store under static key
 * objects, not in fields of this class.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Virtual;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    using FExplorer = global::Torrovio.RaltaRix.ObjectExplorerContainerAttribute;

    /// <summary>
    /// Encapsulates a form of an HTML web page.
    /// </summary>
    /// <example>
    /// <code language="C#">
    /// // Submit the form.
    /// orderForm.Submit();
    /// </code>
    /// </example>
    [ToolboxBitmap(typeof(Form), "Form.bmp")]
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    [FExplorer(true, false)]
    public class Form : WebControl
    {
        /// <summary>
        /// Names the only target type this control accepts, which is the type FormElement casts
        /// Element to.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(IHtmlFormElementTarget);
        }

        // PRIVATE

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Required)]
        protected IHtmlFormElementTarget FormElement
        {
            get
            {
                // The "as" cast gives null instead of throwing when no element is attached or it
                // has another type, so every caller runs VerifyElement before dereferencing this.
                return Element as IHtmlFormElementTarget;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Basic)]
        public string Action
        {
            get
            {
                // Verifies before touching FormElement, because FormElement may be null.
                VerifyElement();

                var uri = FormElement.Action;
                // A missing action stays null instead of failing on ToString; otherwise the Uri is
                // returned in its string form.
                return uri == null ? null : uri.ToString();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Basic)]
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
                // The new method is written straight through to the page element, with no copy
                // kept on this control.
                FormElement.Method = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Basic)]
        public string HtmlName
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
        [MemberVisibility(MemberVisibilityLevel.Basic)]
        public string HtmlTarget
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

        [MemberVisibility(MemberVisibilityLevel.Basic)]
        public void Submit()
        {
            VerifyElement();
            // The submit is performed by the target element; this method only checks the element
            // and forwards the call.
            FormElement.Submit();
        }

        [MemberVisibility(MemberVisibilityLevel.Basic)]
        public void Reset()
        {
            VerifyElement();
            // The reset is likewise forwarded unchanged to the target element after the check.
            FormElement.Reset();
        }


        //EVENTS
        #region Events

        // Define event keys here.  Keys are used rather than constants in order
        // to optimize the lookup of events.
        [EventName("Submitting")]
        protected static readonly object SubmittingEvent = new object();

        /// <summary>
        /// Each key is a separate object instance, so the Submitting and Resetting handlers are
        /// looked up by identity and never share an entry.
        /// </summary>
        [EventName("Resetting")]
        protected static readonly object ResettingEvent = new object();

        [ExpeditorPropertyDefinition("Submit")]
        [RaltaRix.Design.Synchronicity(RaltaRix.Design.Synchronicity.Synchronous)]
        [MemberVisibility(MemberVisibilityLevel.Basic)]
        public event CancelEventHandler Submitting
        {
            add
            {
                // Handlers are kept in the base class's store under this key, so the event has no
                // backing field in this class.
                AddEventHandler(SubmittingEvent, value);
            }
            remove
            {
                RemoveEventHandler(SubmittingEvent, value);
            }
        }

        [ExpeditorPropertyDefinition("Reset")]
        [RaltaRix.Design.Synchronicity(RaltaRix.Design.Synchronicity.Synchronous)]
        [MemberVisibility(MemberVisibilityLevel.Basic)]
        public event CancelEventHandler Resetting
        {
            add
            {
                // Adding and removing must use the same key object, or a removed handler would
                // stay registered.
                AddEventHandler(ResettingEvent, value);
            }
            remove
            {
                RemoveEventHandler(ResettingEvent, value);
            }
        }

        #endregion

        [Browsable(false)]
        public override bool CanModifyIsContainer
        {
            get
            {
                // Always false, so a Form's container setting cannot be changed through this
                // property.
                return false;
            }
        }
    }
}
