/*
 * Designer for SapForm windows, built on the virtual container-window designer rather than
 * SapControlDesigner.
 */
namespace RaltaRix.Adapters.SAP.Design
{
    public class SapFormDesigner : RaltaRix.Adapters.Virtual.Design.VirtualControlContainerWindowDesigner
    {
        public override System.Type GetControlType() { return typeof(RaltaRix.Adapters.SAP.Controls.SapForm); }
        public SapFormDesigner() { }
    }
}
