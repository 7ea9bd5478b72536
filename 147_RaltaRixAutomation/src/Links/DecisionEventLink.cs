/*
 * Wraps a runtime decision link as an event link. The constructor requires the link to be a
 * RuntimeDecisionLink and keeps a typed reference to it, so the source member name and the
 * decision value can be read without casting again. Source validation is overridden to accept any
 * link.
 */
using System;

namespace RaltaRix.Automation.Links
{
	/// <summary>
	/// This class provides functionality for setting, validating and processing decision event links.
	/// </summary>
	public class DecisionEventLink : EventLink
	{
		private RuntimeDecisionLink mRuntimeDecisionLink;

		/// <summary>
		/// Constructor prserves a DecisionEventLink instance with its sever variables as 
		/// RuntimeLink and Automator.
		/// </summary>
		/// <param name="runtimeLink">Runtime link.</param>
		/// <param name="automator">Automator instance.</param>
		public DecisionEventLink(RuntimeLink runtimeLink, Automator automator) : base(runtimeLink, automator)
		{
			// The base constructor has already run with this link by the time this check happens,
			// so a wrong link type throws only after base construction.
			if (!(runtimeLink is RuntimeDecisionLink))
			{
				throw new System.InvalidCastException("DecisionEventLink must be created with RuntimeDecisionLink");
			}

			mRuntimeDecisionLink = (RuntimeDecisionLink)runtimeLink;
		}

		/// <summary>
		/// Name property gets name of parent member.
		/// </summary>
		public string ParentMemberName
		{
			get
			{
				return this.mRuntimeDecisionLink.SourcePortInfo.MemberName;
			}
		}

		/// <summary>
		/// DecisionValue property gets current decisions value.
		/// </summary>
		public string DecisionValue
		{
			get
			{
				return this.mRuntimeDecisionLink.DecisionValue;
			}
		}

		/// <summary>
		/// ValidateSource method validates source link.
		/// Args:
		///   link: Runtime link to be validated.
		/// </summary>
		protected override void ValidateSource(RuntimeLink link)
		{ }
	}
}
