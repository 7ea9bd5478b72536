/*
 * Designer for table row elements: it requires a table-row target in Initialize and creates
 * TableRow controls.
 */
using System;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Utils;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	public class VirtualHtmlTableRowElementDesigner : VirtualHtmlElementDesigner
	{
	    /// <summary>
	    /// Set in Initialize; the check there guarantees it is non-null afterwards.
	    /// </summary>
	    private RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlTableRowElementTarget mTableRowElementTarget;

	    public override void Initialize(System.ComponentModel.IComponent component)
	    {
	        mTableRowElementTarget = component as RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlTableRowElementTarget;
	        
	        if (mTableRowElementTarget == null)
	        {
	            throw new Torrovio.Exceptions.BaseApplicationException("Component is not a IHtmlTableRowElementTarget.");
	        }

	        base.Initialize(component);
	    }

	    public override Type GetControlType()
	    {
	        return typeof (Controls.TableRow);
	    }
	}
}
