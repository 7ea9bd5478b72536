/*
 * Singleton that turns global component add and remove notifications into toolbox action changes.
 * The constructor subscribes to the global change service. Dispose unsubscribes and drops that
 * reference, so handlers stay attached until Dispose runs. Initialize records whether the current
 * design component is scoped, and until it is called the Macro branch never fires. Each relevant
 * add or remove raises ToolboxActionChanged with a list that pairs action types with booleans.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;

using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;

using RaltaRixDesign = RaltaRix.Design;

namespace Torrovio.Toolbox.Services
{
	[Service ( typeof(IToolboxActionChangeService), ServiceType.SingletonService, SupportedContainers.RaltaRixStudio )]
	public class ToolboxActionChangeService : IToolboxActionChangeService, IDisposable
	{
		private IGlobalComponentChangeService mGlobalComponentChangeService;
		private readonly IAutomationComponentBridge mAutomationComponentBridge;
		private readonly IScopedAutomationHelper mScopedAutomationHelper;
		/// <summary>
		/// Set only by Initialize. It stays false until then and is recomputed each time Initialize
		/// receives another component.
		/// </summary>
		private bool mIsScopedAutomation;

		public ToolboxActionChangeService ( IGlobalComponentChangeService globalComponentChangeService, IAutomationComponentBridge automationComponentBridge, IScopedAutomationHelper scopedAutomationHelper )
		{
			mGlobalComponentChangeService = globalComponentChangeService;
			mAutomationComponentBridge = automationComponentBridge;
			mScopedAutomationHelper = scopedAutomationHelper;

			mGlobalComponentChangeService.ComponentAdded += OnComponentAdded;
			mGlobalComponentChangeService.ComponentRemoved += OnComponentRemoved;
		}

		public void Initialize (RaltaRixDesign.IDesignComponent designComponent )
		{
			if (designComponent == null) throw new ArgumentNullException( "designComponent" );

			// Scoping is looked up by the component's Id converted to a string.
			mIsScopedAutomation = mScopedAutomationHelper.IsScoped( designComponent.Id.ToString() );
		}

		public event EventHandler<ToolboxActionEventArgs> ToolboxActionChanged;

		protected internal void OnComponentAdded ( object sender, ComponentEventArgs e )
		{
			NotifyActionChange( e, true );
		}

		protected internal void OnComponentRemoved ( object sender, ComponentEventArgs e )
		{
			NotifyActionChange( e, false );
		}

		private void NotifyActionChange ( ComponentEventArgs e, bool isAdded )
		{
			var actions = new List<KeyValuePair<ToolboxActionType, bool>>();

			// Notify of Static Members change action
			if (mAutomationComponentBridge.IsComponentKind( e.Component, AutomationComponentKind.Action )) {
				actions.Add( new KeyValuePair<ToolboxActionType, bool> (ToolboxActionType.StaticMember,  !isAdded)); // Remove
				actions.Add( new KeyValuePair<ToolboxActionType, bool> (ToolboxActionType.UserComponent, isAdded)); // Add
			}
			else if (mAutomationComponentBridge.IsComponentKind( e.Component, AutomationComponentKind.Macro ) && mIsScopedAutomation) { // Is container scoped? should be true
				actions.Add( new KeyValuePair<ToolboxActionType, bool> (ToolboxActionType.StaticMember,  false)); // Force false
				actions.Add( new KeyValuePair<ToolboxActionType, bool> (ToolboxActionType.UserComponent, !isAdded)); // Remove
			}
			else return;

			// Reached only for an Action, or for a Macro when scoped; every other component kind
			// returns above without raising the event.
			ToolboxActionChanged?.Invoke(this, new ToolboxActionEventArgs( actions ));
		}

		public void Dispose ( )
		{
			// The null check makes a second Dispose call do nothing.
			if (mGlobalComponentChangeService != null) {
				mGlobalComponentChangeService.ComponentAdded -= OnComponentAdded;
				mGlobalComponentChangeService.ComponentRemoved -= OnComponentRemoved;
				mGlobalComponentChangeService = null;
			}
		}
	}
}
