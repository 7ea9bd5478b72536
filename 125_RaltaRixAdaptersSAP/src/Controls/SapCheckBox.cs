/*
 * Adapts a check-box target. Each property accessor fetches the target through
 * VerifySapCheckBoxTarget and reads or writes the same-named member on it. Subscriptions to
 * CheckedChanged and CheckStateChanged are stored in Events under static key objects, and
 * AddEventHandler is given a lambda that hooks the target's matching event to OnCheckedChanged or
 * OnCheckStateChanged. Those handlers raise the stored subscribers through FireEventAsynchronously
 * with the same key. RegisterEvents and UnregisterEvents attach or detach the target hooks for
 * each key that has subscribers, so both must be updated whenever an event is added.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Targets;
using RaltaRix.Extensions;
using RaltaRix.TypeManagement;
using RaltaRix.Design;

namespace RaltaRix.Adapters.SAP.Controls
{
    /// <summary>
    /// SapCheckBox exposes interface and behavior of SAP checkbox element.
    /// </summary>
    [ToolboxBitmap(typeof(System.Windows.Forms.CheckBox))]
    [DesignerCategory("Code"), ToolboxItem(false)]
    public class SapCheckBox : SapControl
    {
        #region Event keys

        /// <summary>
        /// Identity key for CheckedChanged subscribers in Events. The event accessors,
        /// OnCheckedChanged and the register methods all look subscribers up by this one object.
        /// </summary>
        [EventName("CheckedChanged")]
        protected static readonly object CheckedChangedEvent = new object();

        [EventName("CheckStateChanged")]
        protected static readonly object CheckStateChangedEvent = new object();

        #endregion

        #region Public properties

        /// <summary>
        /// This property is irrelevant to a SAP CheckBox because it has no 
        /// AutoCheck capability but rather is always explicitly checked or not.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.BeyondSeam)]
        [Category("Appearance"), Description("Gets a value indicating whether the Checked or CheckState values and the check box's appearance are automatically changed when the check box is clicked.")]
        public bool AutoCheck
        {
            // The value is read from the target on every access, and nothing is cached here.
            get
            {
                // If the verified target is not an ICheckBoxTarget, the as-cast yields null and
                // the member access that follows throws NullReferenceException.
                ICheckBoxTarget target = VerifySapCheckBoxTarget();
                return target.AutoCheck;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.BeyondSeam)]
        [Category("Appearance"), Description("Gets or set a value indicating whether the check box is in the checked state.")]
        public bool Checked
        {
            get
            {
                ICheckBoxTarget target = VerifySapCheckBoxTarget();
                return target.Checked;
            }
            set
            {
                // Writes straight to the target, and this class raises no event itself here.
                ICheckBoxTarget target = VerifySapCheckBoxTarget();
                target.Checked = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.BeyondSeam)]
        [Category("Appearance"), Description("Gets or sets the state of the check box.")]
        public System.Windows.Forms.CheckState CheckState
        {
            get
            {
                ICheckBoxTarget target = VerifySapCheckBoxTarget();
                return target.CheckState;
            }
            set
            {
                ICheckBoxTarget target = VerifySapCheckBoxTarget();
                target.CheckState = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.BeyondSeam)]
        [Category("Appearance"), Description("Gets or sets a value indicating whether the check box will allow three check states rather than two.")]
        public bool ThreeState
        {
            // There is no setter, so the two- or three-state mode can only be read through this
            // wrapper.
            get
            {
                ICheckBoxTarget target = VerifySapCheckBoxTarget();
                return target.ThreeState;
            }
        }

        #endregion

        #region Public events

        /// <summary>
        /// The new modifier hides an inherited CheckedChanged, so code holding a base-class
        /// reference subscribes to that other event, not this one.
        /// </summary>
        [ExpeditorPropertyDefinitionAttribute("Checked", ValueSource.Property, "Checked", ValueSetTechnique.Property, "Checked")]
        [MemberVisibility(MemberVisibilityLevel.BeyondSeam)]
        [Category("Action"), Description("Occurs when the control Checked is changed.")]
        [Synchronicity(Synchronicity.Automatic)]
        public new event EventHandler CheckedChanged
        {
            add
            {
                // The lambda subscribes OnCheckedChanged to the target's event through
                // ICheckControlTarget. If the target does not implement that interface, the cast
                // throws InvalidCastException.
                AddEventHandler(CheckedChangedEvent, value,
                    () => { ((ICheckControlTarget)CheckBoxTarget).CheckedChanged += new EventHandler(OnCheckedChanged); });
            }
            remove
            {
                // Removal uses a freshly created delegate, which still matches the one added
                // earlier because delegates compare equal by target object and method.
                RemoveEventHandler(CheckedChangedEvent, value,
                    () => { ((ICheckControlTarget)CheckBoxTarget).CheckedChanged -= new EventHandler(OnCheckedChanged); });
            }
        }

        [ExpeditorPropertyDefinitionAttribute("CheckState", ValueSource.Property, "CheckState", ValueSetTechnique.Property, "CheckState")]
        [MemberVisibility(MemberVisibilityLevel.BeyondSeam)]
        [Category("Action"), Description("Occurs when the control check status changes.")]
        [Synchronicity(Synchronicity.Automatic)]
        public new event EventHandler CheckStateChanged
        {
            add
            {
                AddEventHandler(CheckStateChangedEvent, value,
                    () => { ((ICheckControlTarget)CheckBoxTarget).CheckStateChanged += new EventHandler(OnCheckStateChanged); });
            }
            remove
            {
                RemoveEventHandler(CheckStateChangedEvent, value,
                    () => { ((ICheckControlTarget)CheckBoxTarget).CheckStateChanged -= new EventHandler(OnCheckStateChanged); });
            }
        }

        #endregion

        #region Protected event handler methods

        /// <summary>
        /// Bridges target notifications to subscribers. The target's sender is dropped, and args
        /// pass through unchanged under CheckedChangedEvent.
        /// </summary>
        protected void OnCheckedChanged(object sender, EventArgs args)
        {
            FireEventAsynchronously(CheckedChangedEvent, args);
        }

        protected void OnCheckStateChanged(object sender, EventArgs args)
        {
            FireEventAsynchronously(CheckStateChangedEvent, args);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reports ICheckBoxTarget as the accepted target type, the same type that CheckBoxTarget
        /// and both Verify methods cast to.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(ICheckBoxTarget);
        }

        #endregion
        #region Extended control interface

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Implementation)]
        protected virtual ICheckBoxTarget CheckBoxTarget
        {
            get
            {
                // Does no verification, and yields null when ControlTarget is absent or of another
                // type.
                return ControlTarget as ICheckBoxTarget;
            }
        }

        #endregion

        #region Protected event handler registration

        /// <summary>
        /// Keys with no stored subscribers are skipped, so the target is hooked only for events
        /// that someone listens to.
        /// </summary>
        protected override void RegisterEvents()
        {
            base.RegisterEvents();
            EventHandlerList events = Events;

            if (events[CheckedChangedEvent] != null)
                ((ICheckControlTarget)CheckBoxTarget).CheckedChanged += new EventHandler(OnCheckedChanged);

            if (events[CheckStateChangedEvent] != null)
                ((ICheckControlTarget)CheckBoxTarget).CheckStateChanged += new EventHandler(OnCheckStateChanged);
        }

        protected override void UnregisterEvents()
        {
            base.UnregisterEvents();
            EventHandlerList events = Events;

            // Tests the same keys as RegisterEvents, so each detach mirrors an attach made there.
            if (events[CheckedChangedEvent] != null)
                ((ICheckControlTarget)CheckBoxTarget).CheckedChanged -= new EventHandler(OnCheckedChanged);

            if (events[CheckStateChangedEvent] != null)
                ((ICheckControlTarget)CheckBoxTarget).CheckStateChanged -= new EventHandler(OnCheckStateChanged);
        }

        #endregion

        #region Protected internal new methods

        /// <summary>
        /// Overridable counterpart of VerifySapCheckBoxTarget. The properties in this class call
        /// the private method, so overriding this one does not change their behaviour.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Implementation)]
        protected virtual ICheckBoxTarget VerifyCheckBoxTarget()
        {
            return VerifyTarget() as ICheckBoxTarget;
        }

        #endregion
        #region Private implementation

        /// <summary>
        /// The CheckBoxTarget property is tested for null before being returned.
        /// </summary>
        /// <returns>CheckBox target</returns>
        private ICheckBoxTarget VerifySapCheckBoxTarget()
        {
            // Returns null when the verified target is not an ICheckBoxTarget, and the property
            // accessors dereference the result without a null check.
            return VerifyTarget() as ICheckBoxTarget;
        }

        #endregion
    }
}
