/*
 * Designer for table elements: it requires a table-element target in Initialize and creates Table
 * controls.
 */
using System;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Utils;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	public class VirtualHtmlTableElementDesigner : VirtualHtmlElementDesigner
	{
	    /// <summary>
	    /// Set in Initialize; the check there guarantees it is non-null afterwards.
	    /// </summary>
	    private RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlTableElementTarget mTableElementTarget;

	    public override void Initialize(System.ComponentModel.IComponent component)
	    {
	        mTableElementTarget = component as RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlTableElementTarget;
	        
	        if (mTableElementTarget == null)
	        {
	            throw new Torrovio.Exceptions.BaseApplicationException("Component is not a IHtmlTableElementTarget.");
	        }

	        base.Initialize(component);
	    }

	    public override Type GetControlType()
	    {
	        return typeof (Controls.Table); 
	    }
	}
}
