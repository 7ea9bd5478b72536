/*
 * Control action that writes text into an accessible control's value on the control itself, with
 * Refresh false. The constructor rejects a null value. DoAction writes the value handed to it,
 * which need not be the stored Value.
 */
using Torrovio.RpaService.Common;
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Torrovio.RpaService.Scheduler.Configuration
{
    [DebuggerDisplay("Set = {Value}")]
    public class ActionSet : IControlAction
    {
        public ActionSet(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            Value = value;
        }

        public string Value { get; private set; }

        bool IControlAction.Refresh => false;

        void IControlAction.DoAction(AccessibleInfo control, string value)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            // Unlike a null control, a null value does not throw: it is logged as a warning and
            // nothing is written.
            if (value == null)
            {
                Loggers.Warn("Value found null for <" + control.Name + "> returning without setting accessible control value.");                
                return;
            }

            control.Accessible.set_accValue(ControlProvider.CHILDID_SELF, value);
        }
    }
}
