/*
 * Matches a target only when every control in the configured Children list finds a matching target
 * through the matching service, searched within the target as an ITargetProvider. The children are
 * an explicit, designer-edited list serialized by reference rather than read from
 * Control.Controls. Each read of Children drops entries that are no longer in Control.Controls, so
 * controls deleted from the owner are gone before matching. The matching service comes from
 * Control.Site on first use and is cached. A failure traces an info diagnostic that names the
 * first unmatched child when it has a site.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using Torrovio.Exceptions;
using RaltaRix.Diagnostics;
using RaltaRix.Serialization;

namespace RaltaRix.Adapters.MatchRules
{
	/// <summary>
	/// MatchRuleChildren is a match rule which holds children components.
	/// </summary>
    [Description("Control Children Match Rule")]
	[MatchRule(typeof(ITarget), MatchRuleAllow.IncludeWithMatchRules, null, true, false)]
	public class ControlChildrenMatchRule : MatchRule
	{
		#region Data

		/// <summary>
		/// Contained children components.
		/// </summary>
		protected ArrayList mChildren;

		/// <summary>
		/// Reference to the matching service to process child rules.
		/// </summary>
		protected IMatchingService mMatchingService;

		#endregion

		#region Attributes

		/// <summary>
		/// Gets/sets the children.
		/// </summary>
		/// <value>The children.</value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[SerializeAsReference(true)]
		[Editor("RaltaRix.Adapters.Design.Editors.ControlChildrenEditor, RaltaRix.Adapters.Design", typeof(UITypeEditor))]
		public ArrayList Children
		{
			get
			{
				// Created lazily so callers never see null; an existing list is pruned in place on
				// every read, so this getter changes the stored list.
				if (mChildren == null)
				{
					mChildren = new ArrayList();
				}
				else
				{
					RemoveDeletedChildControls(mChildren);
				}

				return mChildren;
			}
			set
			{
				// Stored as given, including null, which the getter later replaces with a new
				// empty list.
				mChildren = value;
			}
		}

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
					mMatchingService = Control.Site.GetService(typeof(IMatchingService)) as IMatchingService;
					if (mMatchingService == null)
					{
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
			// Initialize the result to false.
			bool success = false;
			string noMatchName = string.Empty;

			// Check that the target is a target provider.
			ITargetProvider targetProvider = target as ITargetProvider;
			// Each read of Children here and in the else branch prunes deleted controls again, so
			// the count reflects only children still owned by Control.
			if (targetProvider != null && Children.Count > 0)
			{
				// Initialize the result to true.
				// Subsequent child matches will only negate this result.
				success = true;

				foreach (IMatchControl childControl in Children)
				{
					if (MatchingService.FindMatchingTarget(childControl, targetProvider) == null)
					{
						success = false;
						// A child with no site fails the match without a name, so the shorter
						// message is traced.
						if (childControl.Site == null)
						{
							break;
						}

						noMatchName = childControl.Site.Name;
						break;
					}
				}
			}
			else if (Children.Count == 0)
			{
				// An empty list matches any target, provider or not; a non-provider target with
				// children falls through with success false and gets the short diagnostic.
				success = true;
			}

			// Display a diagnostic if no match occured.
			if (!success)
			{
				if (noMatchName != string.Empty)
				{
					Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
						string.Format("{0} failed for target {1} - Child control {2} did not match any target", GetType().Name, target, noMatchName));
				}
				else
				{
					Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
						string.Format("{0} failed for target {1}", GetType().Name, target));
				}
			}

			return success;
		}

		/// <summary>
		/// Removes deleted child controls from list.
		/// </summary>
		/// <param name="children">The children.</param>
		private void RemoveDeletedChildControls(IList children)
		{
			// Without an owning control there is nothing to compare against, so the list is left
			// as it is rather than emptied.
			if (Control == null || Control.Controls == null)
			{
				return;
			}

			// Walking backwards keeps the indexes of unvisited entries valid while RemoveAt shifts
			// later items down; with three children where indexes 2 and 0 are gone, removing 2
			// first leaves 0 and 1 where they were.
			for (int i = children.Count - 1; i >= 0; i--)
			{
				// An entry that is not an IMatchControl is tested as null against
				// Control.Controls.
				IMatchControl childControl = children[i] as IMatchControl;
				if (!Control.Controls.Contains(childControl))
				{
					children.RemoveAt(i);
				}
			}
		}

		#endregion
	}
}
