/*
 * Designer for list item elements. It checks the component type and creates ListItem controls.
 * Match rules are tried in order and stop at the first success: ID, basic, inner text, name, then
 * index.
 */
using System;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;

using RaltaRix.Utils;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	public class VirtualHtmlListItemElementDesigner : VirtualHtmlElementDesigner
	{
	    /// <summary>
	    /// Set in Initialize; non-null afterwards.
	    /// </summary>
	    private RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlListItemElementTarget mListItemElementTarget;

	    public override void Initialize(System.ComponentModel.IComponent component)
	    {
	        mListItemElementTarget = component as RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlListItemElementTarget;
	        
	        if (mListItemElementTarget == null)
	        {
	            throw new Torrovio.Exceptions.BaseApplicationException("Component is not a IHtmlListItemElementTarget.");
	        }

	        base.Initialize(component);
	    }

	    public override Type GetControlType()
	    {
	        return typeof (Controls.ListItem); 
	    }

		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption)
		{
            if (TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption)) return true;

			if (CreateBasicElementMatchRules(control, provider)) return true;
			// Inner text is tried before the name rule, so a list item with text is matched by
			// that text even if it also has a name.
			if (CreateInnerTextMatchRule(control, provider)) return true;
			if (CreateElementNameMatchRule(control, provider)) return true;
			if (CreateElementIndexMatchRule(control, provider)) return true;

			return false;
		}
	}
}
