/*
 * Exposes a Windows Forms CheckBox to remote callers through the virtual check box interface.
 * Callers name a control by an ObjectUri whose Id the broker resolves back to the live CheckBox.
 * Reads and writes act directly on that control. Change notifications go the other way:
 * SubscribeToEvents hooks the control's CheckedChanged and CheckStateChanged events, and the
 * handlers forward them by name through ThrowEvent. UnSubscribeToEvents must later be called with
 * the same control to detach them.
 */
using System;
using System.Windows.Forms;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    public class CheckBoxTranslator : BaseControlTranslator, IVirtualCheckBox
    {
        public CheckBoxTranslator(Virtual.CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        { }

        public override bool Supports(object o)
        {
            if (o == null)
                return false;

            if (o is CheckBox)
                return true;

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (this.Supports(o))
            {
                return "RaltaRix.Virtual.Interfaces.IVirtualCheckBox,RaltaRix.Virtual.Interfaces";
            }
            else
            {
                return string.Empty;
            }
        }

        public override string TargetTypeName(object o)
        {
            if (this.Supports(o))
            {
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualCheckBox, RaltaRix.Adapters.Virtual";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// These accessors store no handlers. Listeners are reached by ThrowEvent using the event
        /// name string instead, so the names sent by the handlers below must match these event
        /// names exactly.
        /// </summary>
        public virtual event VirtualEventDelegate CheckedChanged
        {
            add
            {

            }
            remove
            {

            }
        }

        public virtual event VirtualEventDelegate CheckStateChanged
        {
            add
            {

            }
            remove
            {

            }
        }

        /// <summary>
        /// Each getter resolves the Id through the broker. It throws ArgumentNullException naming o
        /// when the Id is unknown or maps to something that is not a CheckBox, so a stale or
        /// mistyped Id fails instead of yielding a default value.
        /// </summary>
        public virtual bool GetAutoCheck(ref ObjectUri o)
        {
            CheckBox control = Broker.GetObjectFromId(o.Id) as CheckBox;

            if (control == null)
                throw new ArgumentNullException("o");

            return control.AutoCheck;
        }

        public virtual bool GetChecked(ref ObjectUri o)
        {
            CheckBox control = Broker.GetObjectFromId(o.Id) as CheckBox;

            if (control == null)
                throw new ArgumentNullException("o");

            return control.Checked;
        }

        public virtual RaltaRix.Virtual.Interfaces.CheckState GetCheckState(ref ObjectUri o)
        {
            CheckBox control = Broker.GetObjectFromId(o.Id) as CheckBox;

            if (control == null)
                throw new ArgumentNullException("o");

            // Checked and Unchecked map one to one. Every other Windows Forms state falls through
            // to the virtual Indeterminate.
            if (control.CheckState == System.Windows.Forms.CheckState.Checked)
                return RaltaRix.Virtual.Interfaces.CheckState.Checked;

            if (control.CheckState == System.Windows.Forms.CheckState.Unchecked)
                return RaltaRix.Virtual.Interfaces.CheckState.Unchecked;

            return RaltaRix.Virtual.Interfaces.CheckState.Indeterminate;
        }

        public virtual bool GetThreeState(ref ObjectUri o)
        {
            CheckBox control = Broker.GetObjectFromId(o.Id) as CheckBox;

            if (control == null)
                throw new ArgumentNullException("o");

            return control.ThreeState;
        }

        /// <summary>
        /// Unlike the getters, the setters silently do nothing when the Id does not resolve to a
        /// CheckBox.
        /// </summary>
        public virtual void SetChecked(ref ObjectUri o, bool value)
        {
            CheckBox control = Broker.GetObjectFromId(o.Id) as CheckBox;

            if (control != null)
                control.Checked = value;
        }

        public virtual void SetCheckState(ref ObjectUri o, RaltaRix.Virtual.Interfaces.CheckState value)
        {
            CheckBox control = Broker.GetObjectFromId(o.Id) as CheckBox;

            if (control == null)
                return;

            // A value outside the three named states matches no case and leaves the control
            // unchanged.
            switch(value)
            {
                case RaltaRix.Virtual.Interfaces.CheckState.Checked:
                    control.CheckState = System.Windows.Forms.CheckState.Checked;
                    break;

                case RaltaRix.Virtual.Interfaces.CheckState.Unchecked:
                    control.CheckState = System.Windows.Forms.CheckState.Unchecked;
                    break;

                case RaltaRix.Virtual.Interfaces.CheckState.Indeterminate:
                    control.CheckState = System.Windows.Forms.CheckState.Indeterminate;
                    break;
            }
        }

        /// <summary>
        /// The base handlers are attached first, then the check box events. Nothing guards against
        /// subscribing twice, and doing so would forward each change twice.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            CheckBox control = o as CheckBox;

            if (control != null)
            {
                control.CheckedChanged += new EventHandler(OnCheckedChanged);
                control.CheckStateChanged += new EventHandler(OnCheckStateChanged);
            }
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            
            // Removing with a fresh delegate works because delegates compare equal by target and
            // method, so this undoes the subscription above.
            CheckBox control = o as CheckBox;

            if (control != null)
            {
                control.CheckedChanged -= new EventHandler(OnCheckedChanged);
                control.CheckStateChanged -= new EventHandler(OnCheckStateChanged);
            }
        }

        /// <summary>
        /// The sender is mapped back to its broker Id, so remote listeners learn which control
        /// changed.
        /// </summary>
        public void OnCheckedChanged(object sender, EventArgs e)
        {
            this.ThrowEvent(Broker.GetIdFromObject(sender), "CheckedChanged");
        }

        public void OnCheckStateChanged(object sender, EventArgs e)
        {
            this.ThrowEvent(Broker.GetIdFromObject(sender), "CheckStateChanged");
        }
    }
}
