using System;
using System.Drawing;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Windows.Targets;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Designer for the buttons of a native tool bar; they are matched by their button id.
	/// </summary>
	public class ToolBarButtonDesigner : InterrogationTargetDesigner
	{
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.ToolBarButton);
		}

		/// <summary>A button is not picked by pointing at it.</summary>
		public override IInterrogationTargetDesigner GetDesignerAtPoint(Point pt, string mode)
		{
			return null;
		}

		public override void FlashHighlight()
		{
		}

		protected override bool AllowSelection(string mode)
		{
			return false;
		}

		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
		{
			return control.Target is ToolBarButton && CreateAndValidateMatchRule(typeof(MatchRules.ToolBarButtonIdMatchRule), control, provider);
		}
	}
}
