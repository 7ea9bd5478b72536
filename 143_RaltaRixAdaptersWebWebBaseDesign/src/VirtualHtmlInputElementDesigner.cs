/*
 * Designer for input elements. The control type follows the input's type: Button and Submit both
 * become Button; checkbox, file, hidden, image and radio get their own controls; any other type
 * becomes TextBox. Match rules combine a type rule with identifying rules instead of stopping at
 * the first success. Kind-specific attribute rules are added only when nothing else matched.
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
	public class VirtualHtmlInputElementDesigner : VirtualHtmlElementDesigner
	{
	    /// <summary>
	    /// Set in Initialize; GetControlType reads it, so Initialize must run first.
	    /// </summary>
	    private RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlInputElementTarget mInputElementTarget;

	    public override void Initialize(System.ComponentModel.IComponent component)
	    {
	        mInputElementTarget = component as RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlInputElementTarget;
	        
	        if (mInputElementTarget == null)
	        {
	            throw new Torrovio.Exceptions.BaseApplicationException("Component is not a IHtmlInputElementTarget.");
	        }

	        base.Initialize(component);
	    }

	    /// <summary>
	    /// The switch always overwrites the initial Input assignment. For example, InputType.Submit
	    /// falls through to the Button case, and a type the switch does not list lands in default
	    /// and yields TextBox.
	    /// </summary>
	    public override Type GetControlType()
	    {
			Type type = typeof(Input);
			
			switch (mInputElementTarget.InputType)
			{
                //Routes unknown input types to Button
				case RaltaRix.Adapters.Web.WebBase.Targets.InputType.Button:
				case RaltaRix.Adapters.Web.WebBase.Targets.InputType.Submit:
					type = typeof(RaltaRix.Adapters.Web.WebBase.Controls.Button);
					break;
				case RaltaRix.Adapters.Web.WebBase.Targets.InputType.CheckBox:
					type = typeof(RaltaRix.Adapters.Web.WebBase.Controls.CheckBox);
					break;
				case RaltaRix.Adapters.Web.WebBase.Targets.InputType.File:
                    type = typeof(RaltaRix.Adapters.Web.WebBase.Controls.FileUploadField);
					break;
				case RaltaRix.Adapters.Web.WebBase.Targets.InputType.Hidden:
					type = typeof(RaltaRix.Adapters.Web.WebBase.Controls.HiddenField);
					break;
				case RaltaRix.Adapters.Web.WebBase.Targets.InputType.Image:
					type = typeof(RaltaRix.Adapters.Web.WebBase.Controls.ImageButton);
					break;
				case RaltaRix.Adapters.Web.WebBase.Targets.InputType.Radio:
					type = typeof(RaltaRix.Adapters.Web.WebBase.Controls.RadioButton);
					break;
				default:
					type = typeof(RaltaRix.Adapters.Web.WebBase.Controls.TextBox);
					break;
			}

	        return type;
	    }

		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption)
		{

            if (TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption)) return true;

			// The type rule is always attempted. The `|=` always evaluates its right side, so the
			// type rule can sit alongside a basic or name rule; inside it, `||` means the name
			// rule runs only when the basic rules fail.
			bool result = CreateElementTypeMatchRule(control, provider);
			result |= CreateBasicElementMatchRules(control, provider) || CreateElementNameMatchRule(control, provider);
			
			// The index rule is added only outside queryable ancestors, and it is attempted even
			// when earlier rules already succeeded.
			if(!IsDescendantOfQueryableControl(control))
				result |= CreateElementIndexMatchRule(control, provider);
			
			// The kind-specific fallbacks run only when the type, basic, name and index steps all
			// returned false. For example, a TextBox with none of those ends up with a size rule,
			// or with no rule at all.
			if(!result)
			{
				//Can use value or src or alt text
				if (control is Button || control is CheckBox || control is RadioButton)
				{
					result = CreateInputValueMatchRule(control, provider);
				}
				else if (control is ImageButton)
				{
                    // The alt-text rule is tried only when the src rule fails.
                    result = CreateImageButtonSourceMatchRule(control, provider) || CreateImageButtonAltTextMatchRule(control, provider);
				}
				else if (control is TextBox)
				{
                    result = CreateInputSizeMatchRule(control, provider);  
				}
			}

			return result;
		}

        /// <summary>
        /// Property rule on the value attribute, used for buttons, check boxes and radio buttons.
        /// </summary>
        protected virtual bool CreateInputValueMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("value", control, provider, false);
        }

        protected virtual bool CreateImageButtonSourceMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("src", control, provider, false);
        }

        protected virtual bool CreateImageButtonAltTextMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("alt", control, provider, false);
        }

        /// <summary>
        /// Property rule on the size attribute, used for text boxes.
        /// </summary>
        protected virtual bool CreateInputSizeMatchRule(IMatchControl control, ITargetProvider provider)
        {
            return CreatePropertyMatchRule("size", control, provider, false);
        }
	}
}
