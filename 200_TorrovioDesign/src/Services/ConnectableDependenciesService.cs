/*
 * Finds the connectable hosts inside an automation whose InstanceUniqueId has a given dependency
 * as its ParentId. Both public methods check their arguments and then share a single scan over the
 * automation's children from the hierarchy helper. One method collects every matching host; the
 * other stops at the first match and returns only whether one exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;

namespace Torrovio.Design.Services
{
	/// <summary>
	/// Service that provides helper functionality for connectable dependencies.
	/// </summary>
	[Service(typeof(IConnectableDependenciesService), ServiceType.Transient, SupportedContainers.Designer | SupportedContainers.Studio)]
	public class ConnectableDependenciesService : IConnectableDependenciesService
	{
		private readonly IHierarchyHelperService mHierarchyHelperService;

		public ConnectableDependenciesService(IHierarchyHelperService hierarchyHelperService)
		{
			mHierarchyHelperService = hierarchyHelperService;
		}

		/// <summary>
		/// Gets the connectable hosts that are dependent on the given dependency Id.
		/// </summary>
		/// <param name="automation">The automation to search.</param>
		/// <param name="dependencyId">The dependency Id to filter on.</param>
		/// <returns>A collection of connectable hosts that are dependencies.</returns>
		public IEnumerable<IConnectableHost> GetDependentConnectableHosts(IDesignComponent automation, ComponentIdentity dependencyId)
		{
			if (automation == null)
			{
				throw new ArgumentNullException(nameof(automation));
			}
			if (ComponentIdentity.IsNullOrEmpty(dependencyId))
			{
				throw new ArgumentNullException(nameof(dependencyId));
			}

			// The boolean result is ignored: in collecting mode the scan always returns false, so
			// only the out list matters.
			HasDependencies(automation, dependencyId, true, out IEnumerable<IConnectableHost> connectableHosts);

			// Empty when no child host has a matching ParentId.
			return connectableHosts;
		}

		/// <summary>
		/// Determines if the automation has connectable dependencies, other than themselves.
		/// </summary>
		/// <param name="automation">The automation to check for connectable dependencies</param>
		/// <param name="dependencyId">The automation that is the target of the dependency</param>
		/// <returns>True if the given automation has dependencies, false otherwise</returns>
		public bool HasDependentConnectableHosts(IDesignComponent automation, ComponentIdentity dependencyId)
		{
			if (automation == null)
			{
				throw new ArgumentNullException(nameof(automation));
			}
			if (ComponentIdentity.IsNullOrEmpty(dependencyId))
			{
				throw new ArgumentNullException(nameof(dependencyId));
			}

			// Stops the scan at the first matching child host.
			return HasDependencies(automation, dependencyId, false, out _);
		}

		/// <summary>
		/// With returnConnectableHosts false, returns true at the first match and hands back an
		/// empty list. With it true, collects every match and returns false. An automation with no
		/// matching children gives false and an empty list in both modes.
		/// </summary>
		private bool HasDependencies(IDesignComponent automation, ComponentIdentity dependencyId, bool returnConnectableHosts, out IEnumerable<IConnectableHost> connectableHosts)
		{
			List<IConnectableHost> connectableHostsList = new List<IConnectableHost>();

			// Each child that is not a connectable host, or whose InstanceUniqueId is null, is
			// skipped.
			foreach (IComponent component in mHierarchyHelperService.GetAllChildren(automation))
			{
				// We only need to check registered Automators which have an Id
				if (!(component is IConnectableHost connectableHost))
				{
					continue;
				}

				// Check for null Id
				if (connectableHost.InstanceUniqueId == null)
				{
					continue;
				}

				// Matches hosts whose id's parent equals dependencyId, not hosts whose own id
				// equals it.
				if (connectableHost.InstanceUniqueId.ParentId == dependencyId)
				{
					if (!returnConnectableHosts)
					{
						connectableHosts = new List<IConnectableHost>();
						return true;
					}
					else
					{
						connectableHostsList.Add(connectableHost);
					}
				}
			}

			connectableHosts = connectableHostsList;

			return false;
		}
	}
}
