/*
 * Designer for form elements. It checks the component type in Initialize and creates Form
 * controls. It builds match rules through a short-circuit chain: the ID rule, then the basic
 * element rules and the name rule, then the form's action, target and method attributes as
 * property rules. Each attribute rule sits in its own protected virtual hook, so a subclass can
 * change one attribute's rule without rewriting the chain.
 */
using System;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;

using RaltaRix.Utils;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	public class VirtualHtmlFormElementDesigner : VirtualHtmlElementDesigner
	{
	    /// <summary>
	    /// Set in Initialize; the type check there guarantees it is non-null afterwards.
	    /// </summary>
	    private RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlFormElementTarget mFormElementTarget;

	    public override void Initialize(System.ComponentModel.IComponent component)
	    {
	        mFormElementTarget = component as RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlFormElementTarget;
	        
	        if (mFormElementTarget == null)
	        {
	            throw new Torrovio.Exceptions.BaseApplicationException("Component is not a IHtmlFormElementTarget.");
	        }

	        base.Initialize(component);
	    }

	    public override Type GetControlType()
	    {
	        return typeof (Controls.Form); 
	    }

		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption)
		{
            // Order matters: the identifying rules are tried before the form-attribute rules, and
            // the attribute rules act only as fallbacks when nothing earlier matched.
            if (TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption)) return true;

			if (CreateBasicElementMatchRules(control, provider)) return true;
			if (CreateElementNameMatchRule(control, provider)) return true;
            if (CreateFormActionMatchRule(control, provider)) return true;
            if (CreateFormTargetMatchRule(control, provider)) return true;
            if (CreateFormMethodMatchRule(control, provider)) return true;

			return false;
		}

        /// <summary>
        /// Builds a property rule on the form's action attribute through the shared property-rule
        /// helper; all three attribute hooks here pass false as the last argument.
        /// </summary>
        protected virtual bool CreateFormActionMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("action", control, provider, false);
        }

        protected virtual bool CreateFormTargetMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("target", control, provider, false);
        }

        protected virtual bool CreateFormMethodMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("method", control, provider, false);
        }
	}
}
