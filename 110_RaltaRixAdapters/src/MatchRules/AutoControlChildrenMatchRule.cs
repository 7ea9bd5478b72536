/*
 * Matches a target only when every control under the rule's Control finds a matching target
 * through the matching service, with the target searched as an ITargetProvider. IsMatch walks
 * Control.Controls in order and stops at the first child that finds nothing. When that child has a
 * site, the info diagnostic names it. The matching service is fetched from Control.Site on first
 * use and then kept in mMatchingService for later calls.
 */
using System.Collections;
using System.ComponentModel;
using Torrovio.Exceptions;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.MatchRules
{
	/// <summary>
    /// AutoControlChildrenMatchRule is a match rule which automatically matches the child controls.
	/// </summary>
    [Description("Auto Control Children Match Rule")]
	[MatchRule(typeof(ITarget), MatchRuleAllow.IncludeWithMatchRules, null, true, false)]
	public class AutoControlChildrenMatchRule : MatchRule
	{
		#region Data

		/// <summary>
		/// Children controls to match against.
		/// </summary>
		protected ArrayList mChildren;

		/// <summary>
		/// Matching service to process the child rules.
		/// </summary>
		protected IMatchingService mMatchingService;

		#endregion

		#region Attributes

		/// <summary>
		/// Gets the matching service.
		/// </summary>
		/// <value>The matching service.</value>
		/// <exception cref="BaseApplicationException"></exception>
		protected IMatchingService MatchingService
		{
			get
			{
				// Get the matching service associated with the container site only.
				if (mMatchingService == null)
				{
					// Resolved once and cached, so Control.Site must be set by the first time a
					// child is checked; IsMatch reaches this only after confirming Control has at
					// least one child.
					mMatchingService = Control.Site.GetService(typeof(IMatchingService)) as IMatchingService;
					if (mMatchingService == null)
					{
						// Throwing here instead of returning null means IsMatch fails with an
						// exception, not a false result, when the site offers no matching service.
						throw new BaseApplicationException("Could not retrieve IMatchingService.");
					}
				}

				return mMatchingService;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Checks to see whether a target matches against this match rule.
		/// </summary>
		/// <param name="target">Target to match against.</param>
		/// <returns>Returns true if this match rule successfuly identifies with the given target; otherwise false.</returns>
		public override bool IsMatch(ITarget target)
		{
			// Initialize the result to true.
			// Subsequent child matches will only negate this result.
			bool success = true;
			string noMatchName = string.Empty;

			// If no control is defined or no controls are in the control, no match occured.
			if (Control == null || Control.Controls == null)
			{
				// A missing Control or controls collection is a failed match, and this path
				// returns before any diagnostic is traced.
				return false;
			}

			// If there are no controls, this match rule will auto match any component in the hierarchy.
			if (Control.Controls.Count == 0)
			{
				// An empty collection matches every target, and the matching service is never
				// requested in this case.
				return true;
			}

			// A target that is not a provider skips the loop and leaves success true, so it
			// matches whenever Control has children.
			ITargetProvider targetProvider = target as ITargetProvider;
			if (targetProvider != null)
			{
				foreach (IMatchControl childControl in Control.Controls)
				{
					if (MatchingService.FindMatchingTarget(childControl, targetProvider) == null)
					{
						success = false;
						// A child without a site still fails the match but leaves noMatchName
						// empty, so the shorter diagnostic is traced.
						if (childControl.Site == null)
						{
							break;
						}

						noMatchName = childControl.Site.Name;
						break;
					}
				}
			}

			// Display a diagnostic if no match occured.
			if (!success)
			{
				if (noMatchName != string.Empty)
				{
					Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
						$"{GetType().Name} failed for target {target} - Child control {noMatchName} did not match any target");
				}
				else
				{
					Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
						$"{GetType().Name} failed for target {target}");
				}
			}

			return success;
		}

		#endregion
	}
}
