/*
 * Tracks which match control and target the match rule debugger is focused on, and reruns matching
 * for that control on request. Initialize must run first, because it registers this instance with
 * the adapter and looks up the matching and selection services that the other members use.
 */
using System;
using System.ComponentModel.Design;

using RaltaRix.Adapters;
using RaltaRix.Utils.Extensions;
using RaltaRix.Design;
using Torrovio.RaltaRix;

namespace RaltaRix.Adapters.Design
{

	public class MatchRuleDebuggerService : IMatchRuleDebuggerService
	{
		public void Initialize(IAdapter adapter)
		{
			if (adapter == null)
				throw new ArgumentNullException("adapter");

			mAdapter = adapter;
			mAdapter.ServiceContainer.AddService(typeof(IMatchRuleDebuggerService), this);

			mMatchingService = mAdapter.Site.GetService<IMatchingService>(true);
			mSelectionService = mAdapter.Site.GetService<ISelectionService>(true);
		}   //Initialize()


		public IControl SelectedControl
		{
			get
			{
				// A control set here overrides the designer selection. Otherwise a primary
				// selection that is not an IMatchControl yields null, and RefreshMatching then
				// does nothing.
				if (AlternateSelectedControl != null)
					return AlternateSelectedControl;

				return mSelectionService.PrimarySelection as IMatchControl;
			}
		}


		public event EventHandler SelectedTargetChanged;


		public ITarget SelectedTarget
		{
			get
			{
				return mSelectedTarget;
			}
			set
			{
				mSelectedTarget = value;
				// The event is raised on every assignment, even when the value is unchanged.
				if (SelectedTargetChanged != null)
				{
					SelectedTargetChanged(this, System.EventArgs.Empty);
				}
			}
		}   //SelectedTarget{}


		public IControl AlternateSelectedControl { get; set; }


		public void RefreshMatching()
		{
			if (SelectedControl == null || !mAdapter.IsRunning)
				return;

			// A control that is already created is detached before matching unless it uses keys.
			if (SelectedControl.IsCreated && (SelectedControl as MatchControl).UseKeysOrQuery != UseKeysOrQuery.UseKeys)
				SelectedControl.Detach();

			// Matching runs against the parent control's target when that target is a target
			// provider, and otherwise against the adapter itself.
			ITargetProvider targetProvider = SelectedControl.Parent?.Target as ITargetProvider;
			if (targetProvider == null)
				targetProvider = mAdapter;

			if (targetProvider != null)
				mMatchingService.MatchControls(new IControl[] { SelectedControl }, targetProvider, false);
		}   //RefreshMatching()


		IAdapter mAdapter;
		ITarget mSelectedTarget;
		IMatchingService mMatchingService;
		ISelectionService mSelectionService;
	}   //MatchRuleDebuggerService{}

}   //ns
