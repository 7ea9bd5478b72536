/*
 * Designer for map elements. Beyond requiring a map-element target in Initialize, everything is
 * inherited from the base designer.
 */
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Utils;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	public class VirtualHtmlMapElementDesigner : VirtualHtmlElementDesigner
	{
	    /// <summary>
	    /// Assigned in Initialize, which throws if the component is not a map-element target.
	    /// </summary>
	    private RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlMapElementTarget mHtmlMapElementTarget;

	    public override void Initialize(System.ComponentModel.IComponent component)
	    {
	        mHtmlMapElementTarget = component as RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlMapElementTarget;
	        
	        if (mHtmlMapElementTarget == null)
	        {
	            throw new Torrovio.Exceptions.BaseApplicationException("Component is not a IHtmlMapElementTarget.");
	        }

	        base.Initialize(component);
	    }
	}
}
