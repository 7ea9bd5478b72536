/*
 * Match rule that identifies any target exposing IProvideVBControlName by that control name.
 * Initialize copies the name from a reference target, and IsMatch compares a candidate's name with
 * it, tracing each failed comparison under the matching category.
 */
using RaltaRix.Diagnostics;
using RaltaRix.Adapters;
using Torrovio.Remoting;
using System.ComponentModel;

namespace RaltaRix.Adapters.PowerBuilder.MatchRules
{
	[Description("Visual Basic Control Name Match Rule")]
	[MatchRule(typeof(IProvideVBControlName), otherMatchRuleAllow: MatchRuleAllow.SelfManaged)]
	[DesignerCategory("Code"), ToolboxItem(false)]
	public class PowerBuilderDataGridMatchRule : MatchRule
	{
		private string mVBControlName;

		public string VBControlName { get => mVBControlName; set => mVBControlName = value; }

		public override bool IsMatch(ITarget target)
		{
			bool isMatch = false;

			IProvideVBControlName vbTarget = target as IProvideVBControlName;

			if (vbTarget != null)
           {
				// Culture-aware and case-sensitive, so a stored "grdMain" does not match a target
				// named "GRDMAIN".
				isMatch = string.Compare(vbTarget.VBControlName, mVBControlName) == 0;
				if (isMatch == false)
					Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control, string.Format("{0} failed - Control Name: {1}, Target Control Name: {2}", this.GetType().Name, VBControlName, vbTarget.VBControlName));
			}
			return (isMatch);
		}

		public override void Initialize(IControl control, ITarget target)
		{
			IProvideVBControlName vbTarget = target as IProvideVBControlName;

			// A target without the interface is ignored here and leaves the stored name unchanged,
			// whereas IsMatch simply returns false for such a target.
			if (vbTarget != null)
				VBControlName = vbTarget.VBControlName;
		}
	}
}
