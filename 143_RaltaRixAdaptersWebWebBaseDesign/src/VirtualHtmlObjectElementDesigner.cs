/*
 * Designer for object elements; it only redirects point hit-testing to the base class's internal
 * lookup.
 */
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Utils;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	public class VirtualHtmlObjectElementDesigner : VirtualHtmlElementDesigner
	{
        public override RaltaRix.Adapters.Design.IInterrogationTargetDesigner GetDesignerAtPoint(System.Drawing.Point point, string mode)
	    {
            return base.GetDesignerAtPointInternal(point, mode);
	    }
	}
}
