/*
 * Maps the designer to the SapAxGrid control type, inheriting SapControlDesigner's name cleanup.
 */
namespace RaltaRix.Adapters.SAP.Design
{
    public class SapAxGridDesigner : RaltaRix.Adapters.SAP.Design.SapControlDesigner
    {
        public override System.Type GetControlType() { return typeof(RaltaRix.Adapters.SAP.Controls.SapAxGrid); }
        public SapAxGridDesigner() { }
    }
}
