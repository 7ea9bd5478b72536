/*
 * Acts as the root designer for the Citrix context. Initialization defers entirely to the base
 * class, and no view object is supplied because GetView returns null. Every toolbox item is
 * reported as supported, and picking a tool does nothing.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using RaltaRix.Design;

namespace Torrovio.Citrix.Design
{
    internal class CitrixContextRootDesigner : RootComponentDesigner
    {
        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
        }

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
