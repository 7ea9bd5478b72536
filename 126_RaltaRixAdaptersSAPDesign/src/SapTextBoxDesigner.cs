/*
 * Maps the designer to the SapTextBox control type, inheriting SapControlDesigner's name cleanup.
 */
namespace RaltaRix.Adapters.SAP.Design
{
    public class SapTextBoxDesigner : RaltaRix.Adapters.SAP.Design.SapControlDesigner
    {
        public override System.Type GetControlType() { return typeof(RaltaRix.Adapters.SAP.Controls.SapTextBox); }
        public SapTextBoxDesigner() { }
    }
}
