/*
 * Supplies the design-time designer for the CEF browser control: parent lookup goes through the
 * target's parent, and point lookups stay on this designer while recording is on.
 */
using System;
using System.Drawing;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Web.WebBase.Design;

namespace Torrovio.Adapters.Web.Cef.Design
{
    public class VirtualCefBrowserTargetDesigner : VirtualBrowserDesigner
    {
        public override Type GetControlType()
        {
            return typeof (CefBrowserControl);
        }

        protected override ITarget GetParentTarget(IControl control)
        {
            // The control argument is ignored.
            return Target.ParentTarget;
        }

        public override IInterrogationTargetDesigner GetDesignerAtPoint(Point pt, string mode)
        {
            // While recording, every point resolves to this designer.
            if (InterrogationService.Recording)
            {
                return this;
            }

            return base.GetDesignerAtPoint(pt, mode);
        }
    }
}
