/*
 * Tree view designer that requires its component to be an MSTreeViewTarget. When that target has a
 * non-blank Visual Basic control name, the designer uses the name both for match rules and for
 * unique naming. Initialize must run before CreateControlMatchRules or CreateUniqueName, because
 * both read the target it stores. Otherwise each method falls back to the TreeViewDesigner
 * behaviour.
 */
using System;
using System.ComponentModel.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.ActiveX;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Windows.Design;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.MicrosoftOCX.Design
{
	/// <summary>
	/// Internal design target for MS tree views.
	/// </summary>
	public class MSTreeViewDesigner : TreeViewDesigner
	{
		/// <summary>
		/// Returns a reference to the MSTreeViewTarget.
		/// </summary>
		MSTreeViewTarget mMSTreeViewTarget;

		/// <summary>
		/// Returns TreeView wrapper.
		/// </summary>
		/// <returns>
		/// Returns TreeView that further contains more specific information about MS TreeView.
		/// </returns>
		public override Type GetControlType()
		{
			return typeof(TreeView);
		}

		/// <summary>
		/// Called from the TargetViewer when the target is initially loaded and allows the target designer to
		/// assign match rules within the Object Viewer dialog.
		/// </summary>
		/// <param name="component">The target instance.</param>
		public override void Initialize(System.ComponentModel.IComponent component)
		{
			// The "as" cast yields null for a null component or one of the wrong type, so the
			// check below rejects both before the base designer sees them.
			mMSTreeViewTarget = component as MSTreeViewTarget;
			if (mMSTreeViewTarget == null)
				throw new BaseApplicationException("Component is not a MSTreeViewTarget.");

			// Base initialization runs only after the target is stored and checked, so a rejected
			// component never reaches the base designer.
			base.Initialize (component);
		}

		/// <summary>
		/// This method is used by the ObjectViewer dialog to create and add match rules to the currently highlighted control.
		/// </summary>
		/// <param name="control">A reference to the current control that the Object Viewer should highlight in the application.</param>
		/// <param name="provider">A reference to the top level window for the Object Viewer to highlight in the application.</param>
		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
		{
			// This stays false when the name is null, empty or only whitespace; for example, "  "
			// trims to empty and the Visual Basic rule is skipped.
			bool result = false;
			if (mMSTreeViewTarget.VBControlName != null && mMSTreeViewTarget.VBControlName.Trim() != String.Empty)
				result = CreateAndValidateMatchRule(typeof(VisualBasicControlNameMatchRule), control, provider);
			// The "||" short-circuits, so a successful Visual Basic name rule skips the base
			// rules; only a skipped or failed rule falls back to them.
			return result || base.CreateControlMatchRules (control, provider, matchRuleOption);
		}

		/// <summary>
		/// Creates a unique name, based on the Visual Basic control name when one is set.
		/// </summary>
		protected override string CreateUniqueName()
		{
			// This uses the same blank test as the match rules, so naming and matching agree on
			// when the Visual Basic name counts.
			if (mMSTreeViewTarget.VBControlName != null && mMSTreeViewTarget.VBControlName.Trim() != String.Empty)
				return base.CreateUniqueName(mMSTreeViewTarget.VBControlName);
			// With no usable Visual Basic name, the base designer picks the name without a hint.
			return base.CreateUniqueName();
		}
	}
}
