/*
 * Designer for text elements: Initialize requires a text-element target before the base setup
 * runs, and new controls are created as TextElement.
 */
using System;
using System.Windows.Forms;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Utils;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	public class VirtualHtmlTextElementDesigner : VirtualHtmlElementDesigner
	{
	    /// <summary>
	    /// Set in Initialize; the check there guarantees it is non-null afterwards.
	    /// </summary>
	    private RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlTextElementTarget mTextElementTarget;

	    public override void Initialize(System.ComponentModel.IComponent component)
	    {
	        mTextElementTarget = component as RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlTextElementTarget;
	        
	        if (mTextElementTarget == null)
	        {
	            throw new Torrovio.Exceptions.BaseApplicationException("Component is not a IHtmlTextElementTarget.");
	        }

	        base.Initialize(component);
	    }

	    public override Type GetControlType()
	    {
	        return typeof (Controls.TextElement); 
	    }
	}
}
