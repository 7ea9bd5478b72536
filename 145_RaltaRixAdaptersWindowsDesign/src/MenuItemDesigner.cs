using System;
using System.Drawing;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Windows.Targets;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Designer for the items of a native menu. Menu items are captured from the menu item editor, not by pointing at
	/// them; they are matched by their path in the menu, else by their command id.
	/// </summary>
	public class MenuItemDesigner : InterrogationTargetDesigner
	{
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.MenuItem);
		}

		/// <summary>A closed menu shows nothing to point at.</summary>
		public override IInterrogationTargetDesigner GetDesignerAtPoint(Point pt, string mode)
		{
			return null;
		}

		/// <summary>A closed menu shows nothing to highlight.</summary>
		public override void FlashHighlight()
		{
		}

		protected override bool AllowSelection(string mode)
		{
			return false;
		}

		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
		{
			MenuItem item = control.Target as MenuItem;
			if (item == null)
				return false;

			if (!string.IsNullOrEmpty(item.Text) && CreateAndValidateMatchRule(typeof(MatchRules.MenuItemPathMatchRule), control, provider))
				return true;

			return item.MenuItemId != 0 && CreateAndValidateMatchRule(typeof(MatchRules.MenuItemIdMatchRule), control, provider);
		}
	}
}
