using System.Drawing.Design;

using RaltaRix.Design;

namespace RaltaRix.Automation.Design
{
    /// <summary>
    /// The root designer the Automator's [Designer] attribute names; like the global container's, it makes no view of its own.
    /// </summary>
    public class AutomationRootDesigner : RootComponentDesigner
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
