using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services
{
	/// <summary>
	/// Keeps the dependencies of an automation (its component info's dependencies) marked as used while a component
	/// of the automation stands for a member of the dependency: a connectable host whose instance id's parent is the
	/// dependency. A dependency no component uses any more stays listed, marked as not used; removing one tells the
	/// listeners (the object explorer).
	/// </summary>
	[Service(typeof(IDependencyMaintenanceService), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
	public class DependencyMaintenanceService : IDependencyMaintenanceService
	{
		private readonly IDesignerIndexService mDesignerIndexService;
		private readonly IComponentDictionaryService mComponentDictionaryService;

		public DependencyMaintenanceService(IDesignerIndexService designerIndexService, IComponentDictionaryService componentDictionaryService)
		{
			mDesignerIndexService = designerIndexService;
			mComponentDictionaryService = componentDictionaryService;
		}

		public event EventHandler<DependencyEventArgs> DependencyRemoved;

		/// <summary>
		/// True for a host in an automation that stands for a member of another design component.
		/// </summary>
		public bool ShouldUpdateDependency(IConnectableHost host)
		{
			if (host?.Automator == null || ComponentIdentity.IsNullOrEmpty(host.InstanceUniqueId))
			{
				return false;
			}

			ComponentIdentity dependencyId = host.InstanceUniqueId.ParentId;
			return !ComponentIdentity.IsNullOrEmpty(dependencyId) && dependencyId != ((IDesignComponent)host.Automator).UniqueId;
		}

		/// <summary>
		/// A component standing for <paramref name="uniqueId"/> was added: its design component is a used dependency.
		/// </summary>
		public void UpdateNewComponentDependencyUsage(ComponentIdentity uniqueId, IAutomator automator)
		{
			if (automator == null)
			{
				throw new ArgumentNullException(nameof(automator));
			}

			ComponentIdentity dependencyId = uniqueId?.ParentId;
			if (ComponentIdentity.IsNullOrEmpty(dependencyId) || dependencyId == automator.UniqueId)
			{
				return;
			}

			DesignComponentDependency dependency = Find(automator, dependencyId);
			if (dependency == null)
			{
				automator.ComponentInfo.Dependencies.Add(new DesignComponentDependency(dependencyId, true));
			}
			else
			{
				dependency.IsUsed = true;
			}
		}

		public void UpdateAllDependencyUsages(IAutomator automator)
		{
			if (automator == null)
			{
				throw new ArgumentNullException(nameof(automator));
			}

			foreach (DesignComponentDependency dependency in automator.ComponentInfo.Dependencies.ToList())
			{
				UpdateDependencyUsage(dependency.Id, automator);
			}
		}

		/// <summary>
		/// Marks the dependency used or not by whether a component of the automation stands for one of its members;
		/// true when that changed.
		/// </summary>
		public bool UpdateDependencyUsage(ComponentIdentity dependencyId, IAutomator automator)
		{
			if (automator == null)
			{
				throw new ArgumentNullException(nameof(automator));
			}

			DesignComponentDependency dependency = Find(automator, dependencyId);
			if (dependency == null)
			{
				return false;
			}

			bool isUsed = Hosts(automator).Any(h => !ComponentIdentity.IsNullOrEmpty(h.InstanceUniqueId) && h.InstanceUniqueId.ParentId == dependencyId);
			if (dependency.IsUsed == isUsed)
			{
				return false;
			}

			dependency.IsUsed = isUsed;
			return true;
		}

		public void RemoveDependency(ComponentIdentity dependencyId, IAutomator automator)
		{
			if (automator == null)
			{
				throw new ArgumentNullException(nameof(automator));
			}

			DesignComponentDependency dependency = Find(automator, dependencyId);
			if (dependency == null)
			{
				return;
			}

			automator.ComponentInfo.Dependencies.Remove(dependency);
			DependencyRemoved?.Invoke(this, new DependencyEventArgs(dependencyId));
		}

		/// <summary>
		/// A component of <paramref name="dependencyId"/> is going away: the automations open in designers that depend
		/// on it find again whether they still use it.
		/// </summary>
		public void UpdateOpenAutomationDependencyUsages(ComponentIdentity dependencyId)
		{
			foreach (FileInformation designer in mDesignerIndexService.GetOpenDesigners().Where(d => d.Type == DesignerType.Automation).ToList())
			{
				if (mComponentDictionaryService.TryGet(new ComponentIdentity(designer.Id), out IAutomator automator))
				{
					UpdateDependencyUsage(dependencyId, automator);
				}
			}
		}

		private static DesignComponentDependency Find(IAutomator automator, ComponentIdentity dependencyId)
		{
			return automator.ComponentInfo.Dependencies.FirstOrDefault(d => d.Id == dependencyId);
		}

		private static IEnumerable<IConnectableHost> Hosts(IAutomator automator)
		{
			return automator.Container?.Components.OfType<IConnectableHost>() ?? Enumerable.Empty<IConnectableHost>();
		}
	}
}
