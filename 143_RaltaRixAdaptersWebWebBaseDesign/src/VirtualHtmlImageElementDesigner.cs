/*
 * Designer for image elements. It checks the component type, creates Image controls, and builds
 * match rules through a short-circuit chain. The chain runs through the ID, basic element and name
 * rules, then falls back to the image's src and finally its alt text.
 */
using System;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;

using RaltaRix.Utils;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	public class VirtualHtmlImageElementDesigner : VirtualHtmlElementDesigner
	{
	    private RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlImageElementTarget mImageElementTarget;

	    public override void Initialize(System.ComponentModel.IComponent component)
	    {
	        mImageElementTarget = component as RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlImageElementTarget;
	        
	        if (mImageElementTarget == null)
	        {
	            throw new Torrovio.Exceptions.BaseApplicationException("Component is not a IHtmlImageElementTarget.");
	        }

	        base.Initialize(component);
	    }

	    public override Type GetControlType()
	    {
	        return typeof (Controls.Image); 
	    }

		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption)
		{
            // The first success ends the chain, so the src and alt rules are reached only when no
            // identifying rule could be built.
            if (TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption)) return true;

			if (CreateBasicElementMatchRules(control, provider)) return true;
			if (CreateElementNameMatchRule(control, provider)) return true;
            if (CreateImageSourceMatchRule(control, provider)) return true;
            if (CreateImageAltTextMatchRule(control, provider)) return true;
			
			return false;
		}

        /// <summary>
        /// Property rule on the src attribute.
        /// </summary>
        protected virtual bool CreateImageSourceMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("src", control, provider, false);
        }

        /// <summary>
        /// Property rule on the alt attribute; this is the last resort in the chain.
        /// </summary>
        protected virtual bool CreateImageAltTextMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("alt", control, provider, false);
        }
	}
}
