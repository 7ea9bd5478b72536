/*
 * Designer for label elements. It checks the component type and creates Label controls. Match
 * rules try the ID rule, then the basic, name and index rules, and stop at the first success.
 */
using System;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;

using RaltaRix.Utils;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	public class VirtualHtmlLabelElementDesigner : VirtualHtmlElementDesigner
	{
	    /// <summary>
	    /// Set in Initialize; non-null afterwards.
	    /// </summary>
	    private RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlLabelElementTarget mLabelElementTarget;

	    public override void Initialize(System.ComponentModel.IComponent component)
	    {
	        mLabelElementTarget = component as RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlLabelElementTarget;
	        
	        if (mLabelElementTarget == null)
	        {
	            throw new Torrovio.Exceptions.BaseApplicationException("Component is not a IHtmlLabelElementTarget.");
	        }

	        base.Initialize(component);
	    }

	    public override Type GetControlType()
	    {
	        return typeof (Controls.Label); 
	    }

		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption)
		{
            if (TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption)) return true;

			// The `||` short-circuits, so the index rule is the last resort and runs only when the
			// basic and name rules both return false.
			return (CreateBasicElementMatchRules(control, provider) || 
                    CreateElementNameMatchRule(control, provider) ||
				    CreateElementIndexMatchRule(control, provider));
		}
	}
}
