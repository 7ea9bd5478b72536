/*
 * Root designer that offers no view of its own, reports every toolbox item as supported, and does
 * nothing when a tool is picked.
 */
using System.Drawing.Design;

using RaltaRix.Design;

namespace Torrovio.GlobalContainer.Design
{
    public class GlobalContainerRootDesigner : RootComponentDesigner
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
