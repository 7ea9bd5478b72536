/*
 * Matches only RENDABEXTreeListTarget targets, by comparing the target's native control name with
 * a TextMatchData pattern. The ITarget overload filters by type and catches any exception, so one
 * failing target yields false and matching continues for the rest. The typed overload does the
 * comparison and traces each failure at FailureTraceLevel. Initialize(IControl, ITarget) fills the
 * pattern from a live target and sets it to ignore case, so a rule made from a control later
 * matches that same control.
 */
using System;
using System.Drawing.Design;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Resources;
using System.Diagnostics;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.RENDABEX.Targets;

namespace RaltaRix.Adapters.RENDABEX.MatchRules
{
   	/// <summary>
	/// A match rule for RENDABEX controls based on the native control's name.
	/// </summary>
	/// <remarks>To filter up the container hierarchy take a look at the ApplicationMatchRule from the
	/// Virtual framework.</remarks>
	[Description("RENDABEX Control Name Match Rule")]
	[MatchRule(typeof(IWindow), MatchRuleAllow.None, null, true, false)]
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class RENDABEXControlNameMatchRule  : MatchRule
	{
		#region Data Members
		/// <summary>
		/// Never null, because the setter swaps null for TextMatchData.Empty; IsMatch and
		/// Initialize rely on this and dereference it without checking.
		/// </summary>
		private TextMatchData mNativeControlName = TextMatchData.Empty;

		#endregion // Data Members

		#region Properties
        [Description("Gets or sets the expected native control name for this control.")]
        [Editor("RaltaRix.Adapters.Design.Editors.TextMatchDataEditor,RaltaRix.Adapters.Design", typeof(UITypeEditor))]
		public TextMatchData NativeControlName
		{
			get { return mNativeControlName; }
			set
			{
				if (value == null)
				{
					mNativeControlName = TextMatchData.Empty;
				}
				else
				{
					mNativeControlName = value;
				}
			}
		}
		#endregion

        /// <summary>
        /// Derived rules can override this to make failure traces louder or quieter; the base level
        /// is Info.
        /// </summary>
        protected virtual TraceLevel FailureTraceLevel
        {
            get { return TraceLevel.Info; }
        }

		/// <summary>
		/// Determines if the target matches this match rule.
		/// </summary>
		/// <param name="target">The target to match.</param>
		/// <returns><see langword="true"/> if the target matches, <see langword="false"/> otherwise.</returns>
		public override bool IsMatch(ITarget target)
		{
            bool match = false;
			// Any other target type, including null, skips the block and returns false without
			// tracing anything.
			RENDABEXTreeListTarget rendabex = target as RENDABEXTreeListTarget;
			if (rendabex != null)
			{
				try
				{
					match = IsMatch(rendabex);
				}
				catch (Exception e)
				{
					// Walks to the innermost exception so the trace shows the root cause rather
					// than a wrapper's message.
					Exception inner = e;
					while (inner.InnerException != null)
						inner = inner.InnerException;
					
                    // The exception is swallowed, so match keeps its initial false.
                    Diagnostic.TraceError(TraceCategory.ADAPTERS, (IDesignComponent)null, (IComponent)null, string.Format("RENDABEXControlNameMatchRule.IsMatch: Id={0} - An exception was thrown while attempting to match: {1}.  Matching will continue for other targets.", ((Window)rendabex).Handle, inner.Message));
				}
			}
            return match;
		}

        /// <summary>
		/// Determines if the target matches this match rule.
		/// </summary>
		/// <param name="virtualControl">The target to match.</param>
		/// <returns><see langword="true"/> if the target matches, <see langword="false"/> otherwise.</returns>
		public bool IsMatch(RENDABEXTreeListTarget virtualControl)
		{
			bool match;
			string expected;

			// On null, expected is set to empty so the failure trace below can still be formatted.
			if (virtualControl != null)
			{
				//is this the the Native Control Name 
				expected = virtualControl.NativeControlName;
				// Despite its name, expected holds the target's actual name, and the stored
				// pattern is tested against it.
				match = this.NativeControlName.IsMatch(expected);
			}
			else
			{
				match = false;
				expected = string.Empty;
			}

			if (!match)
			{
                // The trace records the rule type, the target, the match mode, the pattern and the
                // target's actual name, so a mismatch can be diagnosed from the log alone.
                Diagnostic.Trace(FailureTraceLevel, TraceCategory.MATCHING, (IDesignComponent)Control.Adapter, (IComponent)(Control), string.Format("{0} failed for target {1} - Mode: {2}, Value: {3}, Target Value: {4}", this.GetType().Name, virtualControl, this.NativeControlName.Mode, this.NativeControlName, expected));
			}

			return match;
		}

		/// <summary>
		/// Initializes the match rule to pre-exist for the given control.
		/// </summary>
		/// <param name="virtualControl">The control with which to fill this match rule.</param>
		public void Initialize(RENDABEXTreeListTarget virtualControl)
		{
			// Changes the existing TextMatchData object in place instead of assigning a new one.
			// The override below only calls this with a non-null target.
			this.NativeControlName.Text = virtualControl.NativeControlName;
			this.NativeControlName.IgnoreCase = true;
		}

		#region Initialization
		/// <summary>
		/// Initializes the match rules for the given control.
		/// </summary>
		/// <param name="control">The control upon which this match rule is to be applied.</param>
		/// <param name="target">A control from which to extract initial values for this match rule.</param>
		public override void Initialize(IControl control, ITarget target)
		{
			// A target of any other type leaves the rule unchanged.
			RENDABEXTreeListTarget rendabex = target as RENDABEXTreeListTarget;
			if (rendabex != null)
			{
				this.Initialize(rendabex);
			}
		}
		#endregion
	}
}
