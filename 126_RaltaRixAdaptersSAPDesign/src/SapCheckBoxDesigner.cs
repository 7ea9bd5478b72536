/*
 * Maps the designer to the SapCheckBox control type, inheriting SapControlDesigner's
 * whitespace-collapsing name cleanup.
 */
namespace RaltaRix.Adapters.SAP.Design
{
    public class SapCheckBoxDesigner : RaltaRix.Adapters.SAP.Design.SapControlDesigner
    {
        public override System.Type GetControlType() { return typeof(RaltaRix.Adapters.SAP.Controls.SapCheckBox); }
        public SapCheckBoxDesigner() { }
    }
}
