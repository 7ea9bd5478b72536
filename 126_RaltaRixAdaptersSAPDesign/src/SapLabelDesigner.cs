/*
 * Maps the designer to the SapLabel control type, inheriting SapControlDesigner's name cleanup.
 */
namespace RaltaRix.Adapters.SAP.Design
{
    public class SapLabelDesigner : RaltaRix.Adapters.SAP.Design.SapControlDesigner
    {
        public override System.Type GetControlType() { return typeof(RaltaRix.Adapters.SAP.Controls.SapLabel); }
        public SapLabelDesigner() { }
    }
}
