/*
 * Internal designer that reports the generic TreeView control type and builds on the Windows
 * WindowDesigner.
 */
namespace RaltaRix.Adapters.SAP.Design
{
    internal class SapNativeAxTreeViewDesigner : RaltaRix.Adapters.Windows.Design.WindowDesigner
    {
        public override System.Type GetControlType() { return typeof(RaltaRix.Adapters.Controls.TreeView); }
        public SapNativeAxTreeViewDesigner() { }
    }
}
