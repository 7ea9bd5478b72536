/*
 * Designs a windowless label target. Initialize accepts only a WindowlessLabelTarget.
 * CreateControlMatchRules then builds match rules from whichever of the target's name, control
 * name and text are filled in, and always adds a position rule.
 */
using System;
using System.ComponentModel;
using Torrovio.Exceptions;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.VisualBasic6.Controls;
using RaltaRix.Adapters.VisualBasic6.Targets;
using RaltaRix.Adapters.VisualBasic6.MatchRules;
using RaltaRix.Adapters.ActiveX;
using RaltaRix.Adapters.ActiveX.Design;

namespace RaltaRix.Adapters.VisualBasic6.Design
{
	/// <summary>
	/// Summary description for WindowlessLabelDesigner.
	/// </summary>
	public class WindowlessLabelDesigner : ActiveXWindowlessControlDesigner
	{
		/// <summary>
		/// Set by Initialize, and stays null if Initialize throws.
		/// </summary>
		WindowlessLabelTarget mTarget;

		public override Type GetControlType()
		{
			return typeof(WindowlessLabelControl);
		}

		public override void Initialize(IComponent component)
		{
			// The type check runs before base.Initialize, so the base designer never receives a
			// component of another type.
			mTarget = component as WindowlessLabelTarget;

			if(mTarget == null)
			{
				throw new BaseApplicationException("Component is not a WindowlessLabelTarget");
			}

			base.Initialize (component);
		}

		/// <summary>
		/// Creates all MatchRules applicable for this target.
		/// </summary>
		/// <param name="control">The control that was selected to represent this target.</param>
		/// <param name="provider">The target provider that the target is associated with.</param>
		/// <param name="matchRuleOption">The MatchRuleOption</param>
		public override bool CreateControlMatchRules (IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
		{
			// Each attempt keeps its own result, so every rule is tried before the results are
			// combined.
			bool retVal1 = false, retVal2 = false, retVal3 = false, retVal4 = false;

			// Blank or whitespace-only values are skipped; for example, "  " trims to empty.
			if (WindowlessTarget.Name != null && WindowlessTarget.Name.Trim() != string.Empty)
			{				
				retVal1 = CreateAndValidateMatchRule (typeof (ActiveXWindowlessControlNameMatchRule), control, provider);
			}

			if (WindowlessTarget.VBControlName != null && WindowlessTarget.VBControlName.Trim() != string.Empty)
			{
				retVal2 = CreateAndValidateMatchRule (typeof (VisualBasicControlNameMatchRule), control, provider);
			}

			if (WindowlessTarget.Text != null && WindowlessTarget.Text.Trim() != string.Empty)
			{
				retVal3 = CreateAndValidateMatchRule (typeof (LabelTextMatchRule), control, provider);
			}

			// The position rule needs no property check and is always attempted.
			retVal4 = CreateAndValidateMatchRule (typeof (PositionMatchRule), control, provider);
			
			// True if at least one rule was created and validated; false only when every rule
			// fails or is skipped.
			return retVal1  || retVal2 || retVal3 || retVal4;	
		}

	}
}
