/*
 * Dialog container target that detaches its underlying control when it becomes hidden, and that
 * collects the native child targets the factory creates beneath it.
 */
namespace RaltaRix.Adapters.SAP.Targets
{
using System;
using System.Collections.Generic;
using System.ComponentModel;

using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;

    [Designer("RaltaRix.Adapters.SAP.Design.SapDialogDesigner,RaltaRix.Adapters.SAP.Design",
                "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class SapDialogTarget : VirtualControlContainer
    {
        public override void Initialize(IntPtr hWnd)
        {
            base.Initialize(hWnd);
            // Hidden is wired up in this one-argument overload, so the detach-on-hide behaviour
            // depends on this overload running.
            this.Hidden += new EventHandler(SapDialogTarget_Hidden);
        }

        private void SapDialogTarget_Hidden(object sender, EventArgs e)
        {
            //Although 'Suspended' events will emanate from the control, when the target goes from visible to hidden
            //the native (in proc) state is actually destroyed/destructed with it.  When the control is 'un-suspended'
            //we have no way knowing whether the control is the same instance or a new instance (used in place of the old).
            //This is a very serious problem now (2.1.2) due to the fact that we don't actually destroy() a control (destruct),
            //instead we simply suspend. 
            //As we only listen to 'Visible' changes in the MatchingService we need to do detach when we sense we're not visible.
            if (Control != null && Control.IsCreated)
            {
                // The guard means a hide with no control, or with one not yet created, does
                // nothing.
                Control.Detach();
            }
        }

        /// <summary>
        /// Filled by the factory, this list is only ever added to and is never cleared by this
        /// class.
        /// </summary>
        public IList<IBasicControlTarget> NativeChildTargets { get; } = new List<IBasicControlTarget>();
    }
}
