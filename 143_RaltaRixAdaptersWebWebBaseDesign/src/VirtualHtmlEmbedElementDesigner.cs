/*
 * Design-time designer for embed elements. Initialize accepts only an embed-element target and
 * throws before any base setup otherwise, and new controls are created as WebEmbed. Hit-testing at
 * a point goes straight to the base class's internal lookup. Match rules are tried in a fixed
 * order, and the first rule that succeeds ends the search.
 */
using System;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;

using RaltaRix.Utils;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	public class VirtualHtmlEmbedElementDesigner : VirtualHtmlElementDesigner
	{
	    /// <summary>
	    /// Typed view of the designed component, assigned in Initialize; it is never null once
	    /// Initialize has returned.
	    /// </summary>
	    private RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlEmbedElementTarget mEmbedElementTarget;

	    public override void Initialize(System.ComponentModel.IComponent component)
	    {
	        mEmbedElementTarget = component as RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlEmbedElementTarget;
	        
	        if (mEmbedElementTarget == null)
	        {
	            throw new Torrovio.Exceptions.BaseApplicationException("Component is not a IHtmlEmbedElementTarget.");
	        }

	        base.Initialize(component);
	    }

	    public override Type GetControlType()
	    {
	        return typeof (Controls.WebEmbed); 
	    }
	    
	    public override RaltaRix.Adapters.Design.IInterrogationTargetDesigner GetDesignerAtPoint(System.Drawing.Point point, string mode)
	    {
            return base.GetDesignerAtPointInternal(point, mode);
	    }
	    
		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption)
		{
            // The ID-based rule comes first. Each later rule runs only when every earlier one
            // returned false, and false means no strategy produced a rule.
            if (TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption)) return true;

			if (CreateBasicElementMatchRules(control, provider)) return true;
            if (CreateElementNameMatchRule(control, provider)) return true;

			return false;
		}
	}
}
