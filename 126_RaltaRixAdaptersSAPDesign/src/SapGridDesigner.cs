/*
 * Maps the designer to the SapGrid control type, inheriting SapControlDesigner's name cleanup.
 */
namespace RaltaRix.Adapters.SAP.Design
{
    public class SapGridDesigner : RaltaRix.Adapters.SAP.Design.SapControlDesigner
    {
        public override System.Type GetControlType() { return typeof(RaltaRix.Adapters.SAP.Controls.SapGrid); }
        public SapGridDesigner() { }
    }
}
