/*
 * Designer for a virtual control container that reports, as its control targets, just those
 * virtual targets implementing IBasicControlTarget.
 */
using System.Collections.Generic;
using RaltaRix.Adapters.Targets;
using Forms = System.Windows.Forms;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualWindowControlContainerDesigner : VirtualControlContainerWindowDesigner
    {
        /// <summary>
        /// Direct cast: a component of another type throws InvalidCastException.
        /// </summary>
        VirtualControlContainer mVirtualWindowControlContainer => (VirtualControlContainer)Component;

        protected override IList<IBasicControlTarget> GetControlTargets()
        {
            IList<IBasicControlTarget> controlTargets = new List<IBasicControlTarget>();
            foreach (ITarget control in mVirtualWindowControlContainer.VirtualTargets)
            {
                // Other targets are skipped, keeping source order; the result may be empty.
                var basicControlTarget = control as IBasicControlTarget;
                if(basicControlTarget != null)
                    controlTargets.Add(basicControlTarget);
            }
            return controlTargets;
        }
    }
}
