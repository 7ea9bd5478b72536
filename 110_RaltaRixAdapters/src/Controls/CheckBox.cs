using System;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;
using System.Windows.Forms;
using RaltaRix.Design;
using RaltaRix.RobotInspector;
using RaltaRix.ComponentModel;


namespace RaltaRix.Adapters.Controls
{
    /// <summary>
    /// Represents an automation-ready CheckBox control.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    [ToolboxBitmap(typeof(System.Windows.Forms.CheckBox))]
    public class CheckBox : RaltaRix.Adapters.Controls.Control, IRobotInspectorCheckStateControl
    {
        /// <summary>
        /// Identifies the CheckedChanged event.
        /// </summary>
        [EventNameAttribute("CheckedChanged")]
        protected static readonly object CheckedChangedEvent = new object();

        /// <summary>
        /// Identifies the CheckStateChanged event.
        /// </summary>
        [EventNameAttribute("CheckStateChanged")]
        protected static readonly object CheckStateChangedEvent = new object();

        /// <summary>
        /// Gets a value indicating whether the <see cref="P:RaltaRix.Adapters.Controls.CheckBox.Checked"/> or <see cref="P:RaltaRix.Adapters.Controls.CheckBox.CheckState"/> values and the check box's appearance are automatically changed when the check box is clicked.
        /// </summary>
        /// <returns>true if the <see cref="P:RaltaRix.Adapters.Controls.CheckBox.Checked"/> or <see cref="P:RaltaRix.Adapters.Controls.CheckBox.CheckState"/> values and the check box's appearance change the first time the user clicks the check box; false if the program must change <see cref="P:RaltaRix.Adapters.Controls.CheckBox.Checked"/>, <see cref="P:RaltaRix.Adapters.Controls.CheckBox.CheckState"/>, and the check box's appearance. The default is true.</returns>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Composite)]
        [Category("Appearance")]
        [Description("Gets a value indicating whether the Checked or CheckState values and the check box's appearance are automatically changed when the check box is clicked.")]
        public virtual bool AutoCheck
        {
            get
            {
                // Read live from the target on every access. Nothing is cached on this control.
                ICheckBoxTarget target = VerifyCheckBoxTarget();
                // If the verified target is not an ICheckBoxTarget, target is null and this access
                // throws NullReferenceException.
                return target.AutoCheck;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the check box is in the checked state.
        /// </summary>
        /// <returns>true if the check box is in the checked state; otherwise false. The default is false.</returns>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Composite)]
        [Category("Appearance")]
        [Description("Gets or sets a value indicating whether the check box is in the checked state. Set not available in Events edition.")]
        public bool Checked
        {
            get
            {
                ICheckBoxTarget target = VerifyCheckBoxTarget();
                return target.Checked;
            }
            set
            {
                // Writes straight through to the target. A later get reads the target again, not
                // this value.
                ICheckBoxTarget target = VerifyCheckBoxTarget();
                target.Checked = value;
            }
        }

        /// <summary>
        /// Gets or sets the state of the check box.
        /// </summary>
        /// <returns>One of the <see cref="T:System.Windows.Forms.CheckState"/> values. The default is Unchecked.</returns>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Composite)]
        [Category("Appearance")]
        [Description("Gets or sets the state of the check box. Set not available in Events edition.")]
        public CheckState CheckState
        {
            get
            {
                ICheckBoxTarget target = VerifyCheckBoxTarget();
                return target.CheckState;
            }
            set
            {
                // Same write-through as Checked. The two setters change one underlying state on
                // the target.
                ICheckBoxTarget target = VerifyCheckBoxTarget();
                target.CheckState = value;
            }
        }

        /// <summary>
        /// Gets whether the check box will allow three check states rather than two.
        /// </summary>
        /// <returns>true if the check box is able to display three check states; otherwise, false. The default is false.</returns>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Composite)]
        [Category("Appearance")]
        [Description("Gets whether the check box will allow three check states rather than two.")]
        public virtual bool ThreeState
        {
            get
            {
                // Read-only here. Whether three states are allowed comes only from the target.
                ICheckBoxTarget target = VerifyCheckBoxTarget();
                return target.ThreeState;
            }
        }

        /// <summary>
        /// Occurs when the value of the <see cref="P:RaltaRix.Adapters.Controls.CheckBox.Checked"/> property changes.
        /// </summary>
        [ExpeditorPropertyDefinition("Checked", ValueSource.Property, "Checked", ValueSetTechnique.Property,
            "Checked")]
        [Synchronicity(Synchronicity.Synchronous)]
        [MemberVisibility(MemberVisibilityLevel.Composite)]
        [Category("Action")]
        [Description("Occurs when the control's checked value is changed.")]
        public event EventHandler CheckedChanged
        {
            add
            {
                // The delegate wires OnCheckedChanged to the target. The remove accessor unwires
                // the same method, so the two delegates must stay symmetric or the target keeps a
                // stale subscription.
                AddEventHandler(CheckedChangedEvent, value,
                    delegate
                        {
                            // Uses CheckBoxTarget rather than VerifyCheckBoxTarget, so no
                            // attachment check runs here. A missing or wrong-typed target gives
                            // null.
                            ICheckControlTarget target = CheckBoxTarget;
                            target.CheckedChanged += OnCheckedChanged;
                        });
            }
            remove
            {
                RemoveEventHandler(CheckedChangedEvent, value,
                    delegate
                        {
                            // Must unhook the exact method hooked in add, so the delegate removal
                            // on the target matches.
                            ICheckControlTarget target = CheckBoxTarget;
                            target.CheckedChanged -= OnCheckedChanged;
                        });
            }
        }

        /// <summary>
        /// Occurs when the check state value changes.
        /// </summary>
        [ExpeditorPropertyDefinition("CheckState", ValueSource.Property, "CheckState", ValueSetTechnique.Property, "CheckState")]
        [Synchronicity(Synchronicity.Synchronous)]
        [MemberVisibility(MemberVisibilityLevel.Composite)]
        [Category("Action")]
        [Description("Occurs when the control check status changes.")]
        public event EventHandler CheckStateChanged
        {
            add
            {
                // Same add/remove pairing as CheckedChanged, keyed by CheckStateChangedEvent.
                AddEventHandler(CheckStateChangedEvent, value, delegate
                {
                    ICheckControlTarget target = CheckBoxTarget;
                    target.CheckStateChanged += OnCheckStateChanged;
                });
            }
            remove
            {
                RemoveEventHandler(CheckStateChangedEvent, value, delegate
                {
                    ICheckControlTarget target = CheckBoxTarget;
                    target.CheckStateChanged -= OnCheckStateChanged;
                });
            }
        }

        /// <summary>
        /// Raises the CheckedChanged event.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="args">An EventArgs that contains the event data.</param>
        protected void OnCheckedChanged(object sender, EventArgs args)
        {
            // Forwards the target's event to this control's subscribers under the CheckedChanged
            // key. The target's sender is not passed on, only args.
            FireEventAsynchronously(CheckedChangedEvent, args);
        }

        /// <summary>
        /// Raises the CheckStateChanged event.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="args">An EventArgs that contains the event data.</param>
        protected void OnCheckStateChanged(object sender, EventArgs args)
        {
            // Forwards to subscribers stored under the CheckStateChanged key. The sender from the
            // target is dropped.
            FireEventAsynchronously(CheckStateChangedEvent, args);
        }

        /// <summary>
        /// Gets the type of target to which this control is able to attach.
        /// </summary>
        /// <returns>A type representing the type of target.</returns>
        protected override Type GetAllowedTargetType()
        {
            // Limits attachment to targets assignable to ICheckBoxTarget.
            return (typeof(ICheckBoxTarget));
        }

        /// <summary>
        /// Gets a reference to the target cast as an instance of the <c>ICheckBoxTarget</c> interface.
        /// </summary>
        /// <value>An instance of the ICheckBoxTarget interface.</value>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Restricted)]
        protected virtual ICheckBoxTarget CheckBoxTarget
        {
            // Null when no target is attached or the target is not an ICheckBoxTarget. No
            // verification is done.
            get { return ControlTarget as ICheckBoxTarget; }
        }

        /// <summary>
        /// Registers for events with the underlying target.
        /// </summary>
        protected override void RegisterEvents()
        {
            // Base registration runs first. Then only events that already have subscribers in
            // Events are hooked on the target, so unused target events stay unhooked.
            base.RegisterEvents();
            System.ComponentModel.EventHandlerList eventHandlerList = Events;
            if (eventHandlerList[CheckedChangedEvent] != null)
            {
                CheckBoxTarget.CheckedChanged += OnCheckedChanged;
            }
            if (eventHandlerList[CheckStateChangedEvent] != null)
            {
                CheckBoxTarget.CheckStateChanged += OnCheckStateChanged;
            }
        }

        /// <summary>
        /// Unregisters for events from the underlying target.
        /// </summary>
        protected override void UnregisterEvents()
        {
            // Mirrors RegisterEvents with the same key checks, so only the target events hooked
            // there are unhooked here.
            base.UnregisterEvents();
            System.ComponentModel.EventHandlerList eventHandlerList = Events;
            if (eventHandlerList[CheckedChangedEvent] != null)
            {
                CheckBoxTarget.CheckedChanged -= OnCheckedChanged;
            }
            if (eventHandlerList[CheckStateChangedEvent] != null)
            {
                CheckBoxTarget.CheckStateChanged -= OnCheckStateChanged;
            }
        }

        /// <summary>
        /// Checks to ensure that a target has been connected to this adapter control, that the 
        /// attached target is assignable to the the <c>ICheckBoxTarget</c> type, and that the target 
        /// has not already bee closed.
        /// </summary>
        /// <returns>A reference to this control's target.</returns>
        [MemberVisibility(MemberVisibilityLevel.Restricted)]
        protected virtual ICheckBoxTarget VerifyCheckBoxTarget()
        {
            // The `as` cast yields null instead of throwing when VerifyTarget returns a target of
            // another type.
            return VerifyTarget() as ICheckBoxTarget;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
        [MemberVisibility(MemberVisibilityLevel.Restricted)]
        public override void SetValue(object value)
        {
            // A null value leaves the check state unchanged.
            if (value == null) return;
            bool val = ConvertHelper.SafeConvert<bool>(value);
            // Goes through the Checked setter, so the target write and its verification apply.
            // CheckState is not set directly.
            Checked = val;
        }

        /// <summary>
        /// Gets the value from the underlying target.
        /// </summary>
        /// <returns>The checked state of the check box.</returns>
        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
        [MemberVisibility(MemberVisibilityLevel.Restricted)]
        public override object GetValue()
        {
            // Returns a boxed bool from Checked, matching what SetValue accepts.
            return Checked;
        }
    }
}
