/*
 * Control action that runs an accessible control's default action on the control itself and
 * reports Refresh as true. A null control throws, and the passed value is ignored.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Torrovio.RpaService.Scheduler.Configuration
{
    [DebuggerDisplay("Execute")]
    public class ActionExecute : IControlAction
    {
        string IControlAction.Value { get; }
        
        bool IControlAction.Refresh => true;

        void IControlAction.DoAction(AccessibleInfo control, string value)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            control.Accessible.accDoDefaultAction(ControlProvider.CHILDID_SELF);
        }
    }
}
