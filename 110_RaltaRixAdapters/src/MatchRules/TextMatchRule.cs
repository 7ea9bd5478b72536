/*
 * Base for rules that match a target by comparing a string taken from it against configured
 * TextMatchData. Derived rules extract the target's text and call the protected IsMatch overload.
 * That overload delegates the comparison to Text and traces failures at the level given by
 * FailureTraceLevel, which subclasses may override.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.MatchRules
{
    /// <summary>
	/// Text Match Rule
	/// </summary>
    [Description("Text Rule")]
	public abstract class TextMatchRule : MatchRule
	{
		#region Data

		/// <summary>
		/// Text match configuration data.
		/// </summary>
		private TextMatchData mText = TextMatchData.Empty;

		#endregion

		#region Attributes

		/// <summary>
		/// Gets/sets the text match data configuration for this match rule.
		/// </summary>
		/// <value>The text match data configuration.</value>
		[Editor("RaltaRix.Adapters.Design.Editors.TextMatchDataEditor,RaltaRix.Adapters.Design", typeof(UITypeEditor))]
		public virtual TextMatchData Text
		{
			get
			{
				return mText;
			}
            set
            {
                // Null is replaced with TextMatchData.Empty so IsMatch can call Text.IsMatch
                // without a null check.
                if (value == null)
                {
                    mText = TextMatchData.Empty;
                    return;
                }

                mText = value;
            }
		}

		/// <summary>
		/// Provides access to derived match rules to setup a minimum trace level for logging no matches.
		/// </summary>
		protected virtual System.Diagnostics.TraceLevel FailureTraceLevel
		{
			get
			{
				return System.Diagnostics.TraceLevel.Info;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Checks to see whether a target matches against this match rule.
		/// </summary>
        /// <param name="target">The target being matched.</param>
		/// <param name="text">String to match against the value.</param>
		/// <returns><c>true</c> if the match is successful; <c>false</c> otherwise.</returns>
		protected virtual bool IsMatch(ITarget target, string text)
		{
			bool success = Text.IsMatch(text);
			if (!success)
			{
				// The message records the mode, the configured value and the target's text, so a
				// failed comparison can be understood from the trace alone.
				Diagnostic.Trace(FailureTraceLevel, TraceCategory.MATCHING, Control.Adapter, Control,
					string.Format("{0} failed for target {1} - Mode: {2}, Value: {3}, Target Value: {4}", new object[] { GetType().Name, target, Text.Mode, Text, text }));
			}

			return success;
		}

		#endregion
	}
}
