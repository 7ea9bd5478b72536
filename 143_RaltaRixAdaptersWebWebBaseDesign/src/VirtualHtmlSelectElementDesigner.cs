/*
 * Designer for select elements. It checks the component type, creates Select controls, and builds
 * match rules through a short-circuit chain: ID, basic, name and index, then the size and multiple
 * attributes. Unique control names are derived from the element's name, falling back to its id and
 * then its inner text.
 */
using System;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Utils;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	public class VirtualHtmlSelectElementDesigner : VirtualHtmlElementDesigner
	{
	    /// <summary>
	    /// Set in Initialize; non-null afterwards.
	    /// </summary>
	    private RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlSelectElementTarget mSelectElementTarget;

	    public override void Initialize(System.ComponentModel.IComponent component)
	    {
	        mSelectElementTarget = component as RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlSelectElementTarget;
	        
	        if (mSelectElementTarget == null)
	        {
	            throw new Torrovio.Exceptions.BaseApplicationException("Component is not a IHtmlSelectElementTarget.");
	        }

	        base.Initialize(component);
	    }

	    public override Type GetControlType()
	    {
	        return typeof (Controls.Select); 
	    }

		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption)
		{
            // Ordered fallback chain. The size and multiple attribute rules are reached only when
            // the ID, basic, name and index rules all fail.
            if (TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption)) return true;

			if (CreateBasicElementMatchRules(control, provider)) return true;
            if (CreateElementNameMatchRule(control, provider)) return true;
			if (CreateElementIndexMatchRule(control, provider)) return true;
			if (CreateSelectSizeMatchRule(control, provider)) return true;
			if (CreateSelectMultipleMatchRule(control, provider)) return true;

			return false;
		}

		/// <summary>
		/// Property rule on the select's size attribute.
		/// </summary>
		protected virtual bool CreateSelectSizeMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("size", control, provider, false);
        }
		/// <summary>
		/// Property rule on the multiple attribute; this is the last resort in the chain.
		/// </summary>
		protected virtual bool CreateSelectMultipleMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("multiple", control, provider, false);
        }

        /// <summary>
        /// Chooses the base for the unique name, treating null and empty alike. For example, a
        /// select with an empty name and an id of "country" produces CreateUniqueName("country").
        /// With neither a name nor an id, the inner text is used.
        /// </summary>
        protected override string CreateUniqueName()
        {
            if (!string.IsNullOrEmpty(ElementTarget.Name)) return CreateUniqueName(ElementTarget.Name);
            if (!string.IsNullOrEmpty(ElementTarget.Id)) return CreateUniqueName(ElementTarget.Id);

            return CreateUniqueName(ElementTarget.InnerText);
        }
	}
}
