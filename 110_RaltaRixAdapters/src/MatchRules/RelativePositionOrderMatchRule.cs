/*
 * Matches a target by its position among the targets that GetRelativeOffset counts for the rule's
 * Control, stored as text of the form "offset, count". Initialize records the current position
 * into Order when the rule is set up from a target. IsMatch later rebuilds the same string and
 * compares it using Order's text-matching settings. AllowMatchRule offers the rule only for
 * targets whose offset is not -1, the value that marks a target with no position.
 */
using System.ComponentModel;
using System.Drawing.Design;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.MatchRules
{
	/// <summary>
	/// Match rule to examine a targets relative position to other controls within the same parent control. 
	/// The Order property is used only when matching targets that also match another match rule (such as PropertyMatchRule) within the same Match Rule Set.  
	/// It is designed to decipher duplicate targets within a parent control that do not have any other matchable properties.
	/// </summary>
	[Description("Relative Position Order Match Rule")]
	[MatchRule(typeof(ITarget), MatchRuleAllow.Default, "AllowRelativePositionOrder", false, false)]
	public class RelativePositionOrderMatchRule : MatchRule
	{	
		#region Data
		/// <summary>
		/// Used only as the method-name prefix in diagnostics, while RuleName gives the runtime
		/// type name, which differs for subclasses.
		/// </summary>
		private string ClassName = "RelativePositionOrderMatchRule";
		#endregion
		
		#region Attributes
		/// <summary>
		/// Short name of this rule.
		/// </summary>
		private string RuleName
		{
			get { return this.GetType().Name; }
		}
		
		/// <summary>
		/// The relative position of the target
		/// </summary>
		[Editor("RaltaRix.Adapters.Design.Editors.TextMatchDataEditor,RaltaRix.Adapters.Design", typeof(UITypeEditor))]
		public TextMatchData Order { get; set; } = new TextMatchData();
		#endregion

		#region Methods
		/// <summary>
		/// Determines whether the specified target is match.
		/// </summary>
		/// <param name="target">The target.</param>
		/// <returns>
		///   <c>true</c> if the specified target is match; otherwise, <c>false</c>.
		/// </returns>
		public override bool IsMatch(ITarget target)
		{
			string className = ClassName + ".IsMatch";
			bool success = false;
			int targetCount;
			int relativeOffset = target.GetRelativeOffset(out targetCount, Control);
			
			//-1 indicates the target isn't matchable so no relative offset.
			if (relativeOffset == -1)
			{
				// Traced as an error, unlike an ordinary mismatch below, which is only verbose.
				Diagnostic.TraceError(TraceCategory.MATCHING, Control.Adapter, Control,
					$"{className}: {RuleName} failed to match {target} because the relative offset is not defined.");
				return success;
			}
			
			// Both numbers go into the compared text, e.g. offset 2 among 5 targets gives "2, 5",
			// and if the count becomes 6 the compared text becomes "2, 6".
			string targetText = GetOffsetString(relativeOffset, targetCount);
			success = Order.IsMatch(targetText);
			if (!success)
			{
				Diagnostic.TraceVerbose(TraceCategory.MATCHING, Control.Adapter, Control,
					$"{className}: {RuleName} failed for {target} " +
					$"- Order: {Order}, Target Order: {targetText}");
			}
			
			return success;
		}
		
		/// <summary>
		/// Initializes the match rule using the specified control and target.
		/// </summary>
		/// <param name="control">The control.</param>
		/// <param name="target">The target.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			int targetCount;
			int relativeOffset = target.GetRelativeOffset(out targetCount, control);
			// An undefined offset is written here as "-1, n"; AllowMatchRule returns false for
			// such targets.
			Order.Text = GetOffsetString(relativeOffset, targetCount);
		}
		
		/// <summary>
		/// Determines whether adding this match rule is allowed.
		/// </summary>
		/// <param name="control">The control.</param>
		/// <param name="target">The target.</param>
		/// <returns><c>true</c> if the target has a relative offset within the control; otherwise, <c>false</c>.</returns>
		public override bool AllowMatchRule(IControl control, ITarget target)
		{
			int targetCount;
			return target.GetRelativeOffset(out targetCount, control) != -1;
		}
		
		/// <summary>
		/// Formats the offset information 
		/// </summary>
		/// <param name="offset">The position of a target within its parent control.</param>
		/// <param name="targetCount">The number of target siblings</param>
		private string GetOffsetString(int offset, int targetCount)
		{
			// Initialize and IsMatch both build the compared text through this method, so the
			// separator must stay identical for stored and current positions to agree.
			return $"{offset}, {targetCount}";
		}
		#endregion
	}
}
