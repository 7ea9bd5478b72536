/*
 * Match rule that identifies a data-grid child target by its Name. Initialize records the name of
 * a reference target, and IsMatch later compares a candidate's name with it, writing a matching
 * trace line when they differ. Until Initialize runs, the stored name is null.
 */
using RaltaRix.Adapters;
using System.ComponentModel;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.PowerBuilder.MatchRules
{
	[Description("DataGrid Child Name Match Rule")]
	[MatchRule(typeof(DataGridChildTarget), otherMatchRuleAllow: MatchRuleAllow.SelfManaged)]
	[DesignerCategory("Code"), ToolboxItem(false)]
	public class DataGridChildNameMatchRule:MatchRule
	{

		private string mControlName;

		public string ControlName {
			get { return mControlName; }
			set { mControlName = value; }
		}

		public override bool IsMatch( ITarget target)
		{

			bool isMatch = false;

			DataGridChildTarget dataGridChildTarget = target as DataGridChildTarget;

			// Targets of any other type skip the comparison and return false without a trace.
			if (dataGridChildTarget != null)
			{
				// string.Compare is culture-aware and case-sensitive, and a stored null name
				// equals only a null target name.
				isMatch = string.Compare(dataGridChildTarget.Name, mControlName) == 0;
				if (isMatch == false)
			       Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control, string.Format("{0} failed - Control Name: {1}, Target Control Name: {2}", this.GetType().Name, ControlName, dataGridChildTarget.Name));
			}
			return (isMatch);
		}

		public override void Initialize(IControl control, ITarget target)
		{
			// A direct cast, so a target of another type throws InvalidCastException here.
			DataGridChildTarget TargetControl = (DataGridChildTarget)target;
			ControlName = TargetControl.Name;
		}
	}
}
