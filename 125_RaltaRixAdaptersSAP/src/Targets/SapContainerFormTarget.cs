/*
 * Container target for SAP windows whose Initialize always uses out-of-process generic events,
 * whatever mode the caller passes.
 */
namespace RaltaRix.Adapters.SAP.Targets
{
    using System;
    using System.ComponentModel;

    using RaltaRix.Adapters.Virtual;

    [Designer("RaltaRix.Adapters.Virtual.Design.VirtualControlContainerWindowDesigner,RaltaRix.Adapters.Virtual.Design",
                "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class SapContainerFormTarget : VirtualControlContainer
    { 
        public override void Initialize(IntPtr hwnd, RaltaRix.Virtual.Interfaces.IVirtualBroker broker, Torrovio.Remoting.WindowsMessageInvokeManagementService brokerInvokeManager,GenericEventsSupport genericEventsSupport = GenericEventsSupport.OutOfProcess)
        {
            // SapDockingContainerTarget inherits this override, so docking containers are forced
            // out-of-process as well.
            base.Initialize(hwnd, broker, brokerInvokeManager, GenericEventsSupport.OutOfProcess); // ignore the genericEventsSupport passed in and use OutOfProcess instead.
        }
    }
}
