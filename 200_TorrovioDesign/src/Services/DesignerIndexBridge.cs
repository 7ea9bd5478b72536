/*
 * Relays the designer index service's file-level events to this bridge's own subscribers as
 * designer-host events, but only for nested designers. The constructor attaches four handlers to
 * the index service. Each handler returns early when nobody listens and filters on the nested file
 * type. It then resolves the file id to a design component through the component dictionary, takes
 * the IDesignerHost from that component's site, and raises the matching bridge event. Dispose
 * detaches the handlers and clears the service reference, so a second Dispose does nothing.
 */
using System;
using System.ComponentModel.Design;

using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;

using RaltaRix.Design;
using Torrovio.RaltaRix;

namespace Torrovio.Design.Services
{
	/// <summary>
	/// Implementation of IDesignerIndexBridge
	/// </summary>
	[Service(typeof(IDesignerIndexBridge), ServiceType.Singleton)]
	public class DesignerIndexBridge : IDesignerIndexBridge, IDisposable
	{
		#region Private Properties

		/// <summary>
		/// Not readonly because Dispose sets it to null, and that null marks the bridge as already
		/// disposed.
		/// </summary>
		private IDesignerIndexService mDesignerIndexService;
		private readonly IComponentDictionaryService mComponentDictionaryService;

		#endregion

		#region Constructor

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="designerIndexService"><see cref="IDesignerIndexService"/>instance.</param>
		/// <param name="componentDictionaryService"><see cref="IComponentDictionaryService"/>instance.</param>
		public DesignerIndexBridge(
			IDesignerIndexService designerIndexService,
			IComponentDictionaryService componentDictionaryService)
		{
			mDesignerIndexService = designerIndexService;
			mComponentDictionaryService = componentDictionaryService;

			// subscribe to events
			mDesignerIndexService.ActiveDesignerChanged += DesignerIndexService_ActiveDesignerChanged;
			// All four handlers stay attached for the bridge's whole lifetime until Dispose runs.
			mDesignerIndexService.DesignerOpened += DesignerIndexService_DesignerOpened;
			mDesignerIndexService.DesignerSaved += DesignerIndexService_DesignerSaved;
			mDesignerIndexService.DesignerCanClose += DesignerIndexService_DesignerCanClose;
		}

		#endregion

		#region Native Event Handlers

		/// <summary>
		/// Listening to the IDesignerIndexService.ActiveDesignerChanged event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e"><see cref="DesignerChangedFileInformationEventArgs"/>instance.</param>
		private void DesignerIndexService_ActiveDesignerChanged(object sender, DesignerChangedFileInformationEventArgs e)
		{
			// Returning here when there are no subscribers avoids the component lookups entirely.
			if (ActiveDesignerChanged != null)
			{
				//Open - Close of a nested designer
				if (!((e.OldFileInfo != null && e.OldFileInfo.Type == DesignerType.Nested) ||
					(e.NewFileInfo != null && e.NewFileInfo.Type == DesignerType.Nested)))
					return;

				// Either side may be null when there is no previous or no next designer. Only one
				// side has to be nested for the event to get this far, and both sides are then
				// resolved whatever their type. Going from a nested designer to a top-level one
				// therefore still reports a host for the top-level component if one is found.
				var newDesignComponent
					= e.NewFileInfo == null ? null : mComponentDictionaryService.GetDesignComponent(new ComponentIdentity(e.NewFileInfo.Id), true);
				var oldDesignComponent
					= e.OldFileInfo == null ? null : mComponentDictionaryService.GetDesignComponent(new ComponentIdentity(e.OldFileInfo.Id), true);

				// A host is null when the component is not found, has no site, or its site offers
				// no IDesignerHost.
				var newHost = newDesignComponent?.Site?.GetService<IDesignerHost>();
				var oldHost = oldDesignComponent?.Site?.GetService<IDesignerHost>();

				// The old host comes first and the new host second, and either may be null.
				ActiveDesignerChanged(sender, new ActiveDesignerEventArgs(oldHost, newHost));
			}
		}

		/// <summary>
		/// Listening to the IDesignerIndexService.DesignerOpened event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e"><see cref="FileInformationEventArgs"/>instance.</param>
		private void DesignerIndexService_DesignerOpened(object sender, FileInformationEventArgs e)
		{
			if (DesignerOpened != null)
			{
				//Open - Close of a nested designer
				if (e.FileInfo != null && e.FileInfo.Type == DesignerType.Nested)
				{
					// A component that is not found still produces an event, carrying a null host.
					var args = GetDesignerEventsFromFileInformation(e);
					DesignerOpened(sender, args);
				}
			}
		}

		/// <summary>
		/// Listening to the IDesignerIndexService.DesignerSaved event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e"><see cref="FileInformationEventArgs"/>instance.</param>
		private void DesignerIndexService_DesignerSaved(object sender, FileInformationEventArgs e)
		{
			if (DesignerSaved != null)
			{
				//Open - Close of a nested designer
				if (e.FileInfo != null && e.FileInfo.Type == DesignerType.Nested)
				{
					// Same resolution as for DesignerOpened, so listeners may also receive a null
					// host here.
					var args = GetDesignerEventsFromFileInformation(e);
					DesignerSaved(sender, args);
				}
			}
		}

		/// <summary>
		/// Listening to the IDesignerIndexService.DesignerCanClose event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e"><see cref="CancellableFileInformationEventArgs"/>instance.</param>
		private void DesignerIndexService_DesignerCanClose(object sender, CancellableFileInformationEventArgs e)
		{
			if (DesignerCanClose != null)
			{
				//Open - Close of a nested designer
				if (e.FileInfo != null && e.FileInfo.Type == DesignerType.Nested)
				{
					var designComponent = mComponentDictionaryService.GetDesignComponent(new ComponentIdentity(e.FileInfo.Id), true);
					var currentHost = designComponent?.Site?.GetService<IDesignerHost>();
					// The args start from the index service's current Cancel value, so listeners
					// see a veto that was already set.
					var args = new CancellableDesignerEventArgs(currentHost, e.Cancel);

					DesignerCanClose(sender, args);
					// Merged with OR, so a bridge listener can add a cancel but cannot clear one
					// that is already set.
					e.Cancel |= args.Cancel;
				}
			}
		}

		#endregion

		#region IDesignerIndexBridge Members

		/// <summary>
		/// Raised only when the old or the new designer is nested.
		/// </summary>
		public event ActiveDesignerEventHandler ActiveDesignerChanged;

		public event DesignerEventHandler DesignerOpened;

		public event DesignerEventHandler DesignerSaved;

		public event CancellableDesignerEventHandler DesignerCanClose;

		/// <summary>
		/// Implementing the IDisposable.Dispose.
		/// </summary>
		public void Dispose()
		{
			// The null check makes Dispose safe to call more than once.
			if (mDesignerIndexService != null)
			{
				// unsubscribe events
				mDesignerIndexService.ActiveDesignerChanged -= DesignerIndexService_ActiveDesignerChanged;
				mDesignerIndexService.DesignerOpened -= DesignerIndexService_DesignerOpened;
				mDesignerIndexService.DesignerSaved -= DesignerIndexService_DesignerSaved;
				mDesignerIndexService.DesignerCanClose -= DesignerIndexService_DesignerCanClose;

				mDesignerIndexService = null;
			}
		}

		#endregion

		/// <summary>
		/// Gets the designer events from file information.
		/// </summary>
		/// <param name="e"><see cref="FileInformationEventArgs"/>instance.</param>
		/// <returns><see cref="DesignerEventArgs"/>instance.</returns>
		private DesignerEventArgs GetDesignerEventsFromFileInformation(FileInformationEventArgs e)
		{
			// If the component is not in the dictionary, the result is an args object with a null
			// host instead of no event.
			var designComponent = mComponentDictionaryService.GetDesignComponent(new ComponentIdentity(e.FileInfo.Id), true);
			if (designComponent == null)
				return new DesignerEventArgs(null);

			var currentHost = designComponent.Site?.GetService<IDesignerHost>();

			return new DesignerEventArgs(currentHost);
		}
	}
}
