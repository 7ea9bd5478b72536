using System.Drawing.Design;

using RaltaRix.Design;

namespace RaltaRix.Automation.Design
{
    /// <summary>
    /// The root designer the AutomatorSet's [Designer] attribute names. An automation set is a scoped container
    /// of automators, like the global container, so its root designer makes no view of its own.
    /// </summary>
    public class AutomationSetRootDesigner : RootComponentDesigner
    {
        protected override object GetView()
        {
            return null;
        }

        protected override bool GetToolSupported(ToolboxItem tool)
        {
            return true;
        }

        protected override void ToolPicked(ToolboxItem tool)
        {
        }
    }
}
