/*
 * Turns a Space key released on a Windows Forms button into a "Clicking" virtual event, and
 * reports the virtual interface and target type names that stand for a button. The constructor
 * stores the key-up message under that event name in the inherited message-to-event map.
 * WindowEventMessage later reads the name back from that map, so both must use the same message
 * number.
 */
using System;
using System.Windows.Forms;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    public class ButtonTranslator : BaseControlTranslator, IVirtualButton
    {
        private const uint WM_KEYUP = 0x0101;

        public ButtonTranslator(Virtual.CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
            mMessageEvents.Add(WM_KEYUP, "Clicking");
        }

        public override bool Supports(object o)
        {
            if (o == null)
                return false;

            if (o is Button)
                return true;

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (this.Supports(o)) {
                return "RaltaRix.Virtual.Interfaces.IVirtualButton,RaltaRix.Virtual.Interfaces";
            } else {
                return string.Empty;
            }
        }

        public override string TargetTypeName(object o)
        {
            if (this.Supports(o)) {
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualButton, RaltaRix.Adapters.Virtual";
            } else {
                return string.Empty;
            }
        }


        /// <summary>
        /// Only a key-up whose key code, taken from the low 16 bits of WParam, is Space raises the
        /// event. Any other key passes untouched. Whatever ThrowEvent returns is written to cancel,
        /// so a listener can stop the message.
        /// </summary>
        protected override void WindowEventMessage(ref Virtual.MessageNotification notification, ref bool cancel, ref IntPtr result)
        {           
            if (notification.Message == WM_KEYUP) {
                Keys key = (Keys)((int)notification.WParam & 0xffff);
                if (key == Keys.Space) {
                    Control control = Control.FromHandle(notification.WindowHandle);
                    cancel = this.ThrowEvent(Broker.GetObjectId(control), mMessageEvents[notification.Message]);
                }
            }
        }
    }
}
