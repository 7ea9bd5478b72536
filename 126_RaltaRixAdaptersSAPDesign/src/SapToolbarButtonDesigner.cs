/*
 * Maps the designer to the SapToolbarButton control type, inheriting SapControlDesigner's
 * whitespace-collapsing name cleanup.
 */
namespace RaltaRix.Adapters.SAP.Design
{
    public class SapToolbarButtonDesigner : RaltaRix.Adapters.SAP.Design.SapControlDesigner
    {
        public override System.Type GetControlType() { return typeof(RaltaRix.Adapters.SAP.Controls.SapToolbarButton); }
        public SapToolbarButtonDesigner() { }
    }
}
