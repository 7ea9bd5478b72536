/*
 * Designer for textarea elements. It checks the component type and creates TextArea controls.
 * Match rules are tried in order and stop at the first success: ID, basic, name and index, then a
 * size property rule.
 */
using System;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;

using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Utils;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	public class VirtualHtmlTextAreaElementDesigner : VirtualHtmlElementDesigner
	{
	    /// <summary>
	    /// Set in Initialize; non-null afterwards.
	    /// </summary>
	    private RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlTextAreaElementTarget mTextAreaElementTarget;

	    public override void Initialize(System.ComponentModel.IComponent component)
	    {
	        mTextAreaElementTarget = component as RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlTextAreaElementTarget;
	        
	        if (mTextAreaElementTarget == null)
	        {
	            throw new Torrovio.Exceptions.BaseApplicationException("Component is not a IHtmlTextAreaElementTarget.");
	        }

	        base.Initialize(component);
	    }

	    public override Type GetControlType()
	    {
	        return typeof (Controls.TextArea); 
	    }

		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption)
		{
            // Each rule runs only if all earlier ones returned false, so the size rule is the
            // final fallback.
            if (TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption)) return true;

			if (CreateBasicElementMatchRules(control, provider)) return true;
			if (CreateElementNameMatchRule(control, provider)) return true;
			if (CreateElementIndexMatchRule(control, provider)) return true;
			if (CreateTextAreaSizeMatchRule(control, provider)) return true;

			return false;
		}

		/// <summary>
		/// Property rule on the textarea's size property, which is a different property name from
		/// the one the select designer uses.
		/// </summary>
		protected virtual bool CreateTextAreaSizeMatchRule(IMatchControl control, ITargetProvider provider)
		{
			return CreatePropertyMatchRule("torrovio_size", control, provider, false);
		}
	}
}
