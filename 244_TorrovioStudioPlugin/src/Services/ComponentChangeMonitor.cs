/*
 * Copies component additions and removals from any number of IComponentChangeService instances
 * into the component dictionary service: each added component goes to Add, each removed one to
 * Remove. StartMonitoring records a service in mChangeServiceList and then subscribes to its two
 * events. StopMonitoring removes the service and unsubscribes. Dispose unsubscribes from every
 * service still listed. A null argument throws, while a duplicate or unknown service only logs a
 * warning.
 */
using Torrovio.Design;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;

namespace Torrovio.Studio.Plugin.Services
{
	[Service(typeof(IComponentChangeMonitor))]
	public class ComponentChangeMonitor: IComponentChangeMonitor, IDisposable
	{
		
		#region Constructors

		public ComponentChangeMonitor(IComponentDictionaryService dictionaryService, ILogger logger)
		{
			mDictionaryService = dictionaryService;
			mLogger = logger;
		}

		#endregion Constructors

		#region IDisposable Implementation

		public void Dispose()
		{
			if (mChangeServiceList != null)
			{
				// Unsubscribes each listed service so that none of them keeps referencing this
				// monitor through its event delegates.
				mChangeServiceList.ForEach(DetachFromEvents);
				mChangeServiceList.Clear();
				mChangeServiceList = null;
			}
		}

		#endregion IDisposable implementation

		#region IComponentChangeMonitor Implementation
		/// <summary>
		/// Adds a component change service to the list of monitored services.  Events from this service will be handled by the monitor.
		/// </summary>
		/// <param name="changeService">The IComponentChangeService to monitor.</param>
		public void StartMonitoring(IComponentChangeService changeService)
		{
			if (changeService == null)
			{
				throw new ArgumentNullException("changeService");
			}
			// Adding the same handler twice would deliver every event twice, so each component
			// would reach the dictionary twice; this check stops that.
			if (mChangeServiceList.Contains(changeService))
			{
				mLogger.LogWarning<ComponentChangeMonitor>(StudioLoggerConsts.STUDIO, "ComponentChangeMonitor.StartMonitoring has been called for a change service that is already monitored.");
				return;
			}

			mChangeServiceList.Add(changeService);
			AttachToEvents(changeService);
		}
		/// <summary>
		/// Removes a component change service from the list of monitored services.  Events from this service will no longer be handled by the monitor.
		/// </summary>
		/// <param name="changeService">The IComponentChangeService not to monitor anymore.</param>
		public void StopMonitoring(IComponentChangeService changeService)
		{
			if (changeService == null)
			{
				throw new ArgumentNullException("changeService");
			}
			// An unknown service is only logged, not thrown on, unlike the null case above.
			if (!mChangeServiceList.Contains(changeService))
			{
				mLogger.LogWarning<ComponentChangeMonitor>(StudioLoggerConsts.STUDIO, "ComponentChangeMonitor.StopMonitoring has been called for a change service that is not being monitored.");
				return;
			}

			mChangeServiceList.Remove(changeService);
			DetachFromEvents(changeService);
		}

		#endregion IComponentChangeMonitor Implementation

		#region Private methods

		private void AttachToEvents(IComponentChangeService changeService)
		{
			changeService.ComponentAdded += ChangeService_ComponentAdded;
			changeService.ComponentRemoved += ChangeService_ComponentRemoved;
		}

		/// <summary>
		/// Unlike StopMonitoring, this only unsubscribes the two handlers and leaves the service in
		/// mChangeServiceList.
		/// </summary>
		public void DetachFromEvents(IComponentChangeService changeService)
		{
			changeService.ComponentAdded -= ChangeService_ComponentAdded;
			changeService.ComponentRemoved -= ChangeService_ComponentRemoved;
		}
		
		#endregion Private methods

		private void ChangeService_ComponentRemoved(object sender, ComponentEventArgs e)
		{
			mDictionaryService.Remove(e.Component);
		}

		private void ChangeService_ComponentAdded(object sender, ComponentEventArgs e)
		{
			mDictionaryService.Add(e.Component);
		}

		/// <summary>
		/// Holds every service currently subscribed to. It starts empty and is set to null by
		/// Dispose.
		/// </summary>
		private List<IComponentChangeService> mChangeServiceList = new List<IComponentChangeService>();

		private readonly IComponentDictionaryService mDictionaryService;
		private readonly ILogger mLogger;
	}
}
