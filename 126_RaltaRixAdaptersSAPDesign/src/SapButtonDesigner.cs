/*
 * Maps the designer to the SapButton control type, inheriting SapControlDesigner's name cleanup.
 */
namespace RaltaRix.Adapters.SAP.Design
{
    public class SapButtonDesigner : RaltaRix.Adapters.SAP.Design.SapControlDesigner
    {
        public override System.Type GetControlType() { return typeof(RaltaRix.Adapters.SAP.Controls.SapButton); }
        public SapButtonDesigner() { }
    }
}
