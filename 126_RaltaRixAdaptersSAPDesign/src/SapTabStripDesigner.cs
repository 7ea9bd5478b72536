/*
 * Maps the designer to the SapTabStrip control type, inheriting SapControlDesigner's
 * whitespace-collapsing name cleanup.
 */
namespace RaltaRix.Adapters.SAP.Design
{
    public class SapTabStripDesigner : RaltaRix.Adapters.SAP.Design.SapControlDesigner
    {
        public override System.Type GetControlType() { return typeof(RaltaRix.Adapters.SAP.Controls.SapTabStrip); }
        public SapTabStripDesigner() { }
    }
}
