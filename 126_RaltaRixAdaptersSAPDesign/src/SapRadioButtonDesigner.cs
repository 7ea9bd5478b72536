/*
 * Maps the designer to the SapRadioButton control type, inheriting SapControlDesigner's
 * whitespace-collapsing name cleanup.
 */
namespace RaltaRix.Adapters.SAP.Design
{
    public class SapRadioButtonDesigner : RaltaRix.Adapters.SAP.Design.SapControlDesigner
    {
        public override System.Type GetControlType() { return typeof(RaltaRix.Adapters.SAP.Controls.SapRadioButton); }
        public SapRadioButtonDesigner() { }
    }
}
