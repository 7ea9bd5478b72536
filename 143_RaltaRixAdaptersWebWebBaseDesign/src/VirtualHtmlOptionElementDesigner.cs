using System;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
	/// <summary>
	/// Designer of an option of a select element (the Designer attribute of VirtualHtmlOptionElementTarget and
	/// its Lightning option). An option is an item of a list, matched as a list item is: by its text, name or index.
	/// </summary>
	public class VirtualHtmlOptionElementDesigner : VirtualHtmlElementDesigner
	{
	    private RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlOptionElementTarget mOptionElementTarget;

	    public override void Initialize(System.ComponentModel.IComponent component)
	    {
	        mOptionElementTarget = component as RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlOptionElementTarget;
	        
	        if (mOptionElementTarget == null)
	        {
	            throw new Torrovio.Exceptions.BaseApplicationException("Component is not a IHtmlOptionElementTarget.");
	        }

	        base.Initialize(component);
	    }

		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption)
		{
            if (TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption)) return true;

			if (CreateBasicElementMatchRules(control, provider)) return true;
			if (CreateInnerTextMatchRule(control, provider)) return true;
			if (CreateElementNameMatchRule(control, provider)) return true;
			if (CreateElementIndexMatchRule(control, provider)) return true;

			return false;
		}
	}
}
