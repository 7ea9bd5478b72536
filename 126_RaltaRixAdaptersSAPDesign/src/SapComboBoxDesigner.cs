/*
 * Maps the designer to the SapComboBox control type, inheriting SapControlDesigner's
 * whitespace-collapsing name cleanup.
 */
namespace RaltaRix.Adapters.SAP.Design
{
    public class SapComboBoxDesigner : RaltaRix.Adapters.SAP.Design.SapControlDesigner
    {
        public override System.Type GetControlType() { return typeof(RaltaRix.Adapters.SAP.Controls.SapComboBox); }
        public SapComboBoxDesigner() { }
    }
}
