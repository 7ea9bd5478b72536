/*
 * Works out which toolbox categories apply to a design component. The component's own type is
 * checked first for a ToolboxCategoryAttribute, and UserComponent is the fallback. When the result
 * includes UserComponent, the workspace container holding the component is resolved to a type. If
 * that type carries ScopedContainerAttribute, the filter becomes ContainerScoped plus any flags
 * from the container type's own ToolboxCategoryAttribute.
 */
using System;
using System.Reflection;

using RaltaRix.Utils.Extensions;
using RaltaRixDesign = RaltaRix.Design;

using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Studio.Shared;

namespace Torrovio.Toolbox.Services
{
	[Service ( typeof(IToolboxCategoryQualificationService), ServiceType.SingletonService, SupportedContainers.RaltaRixStudio )]
	public class ToolboxCategoryQualificationService : IToolboxCategoryQualificationService
	{
		private readonly IWorkspaceContainerService mWorkspaceContainerService;
		private readonly IComponentInfoService mComponentInfoService;

		public ToolboxCategoryQualificationService(IWorkspaceContainerService workspaceContainerService, IComponentInfoService componentInfoService)
		{
			mWorkspaceContainerService = workspaceContainerService;
			mComponentInfoService = componentInfoService;
		}

		public ToolboxCategoryFilter GetFilter(RaltaRixDesign.IDesignComponent designComponent)
		{
			if (designComponent == null) throw new ArgumentNullException( "designComponent" );

			// Always check type-first
			var attribute = designComponent.GetType().GetCustomAttribute<ToolboxCategoryAttribute>();
			// A type without the attribute gets UserComponent, so the container check below always
			// runs for it.
			var filter = attribute?.Filter ?? ToolboxCategoryFilter.UserComponent;

			// Override
			if (filter.HasFlag(ToolboxCategoryFilter.UserComponent)) {
				var containerFile = mWorkspaceContainerService.GetContainerFile(designComponent.UniqueId.ToString());
				// A component found in no container file leaves type null, and the
				// null-conditional below then keeps the filter as it is.
				var type = (containerFile != null) ? mComponentInfoService.GetComponentType(new RaltaRixDesign.ComponentIdentity (containerFile.Id)) : null;

				// CBO/CAI 'User components' filter override (scoped only).
				var scopedContainerAttribute = type?.GetCustomAttribute<ScopedContainerAttribute>();
				if (scopedContainerAttribute != null) {
					// This assigns instead of ORing, so the component type's own flags are dropped
					// here, including UserComponent. Example: a component attributed UserComponent
					// inside a scoped container whose type is attributed Macro ends up as
					// ContainerScoped | Macro.
					filter = ToolboxCategoryFilter.ContainerScoped;

					// Also able to choose another category if applicable;
					var toolboxCategoryAttribute = type.GetCustomAttribute<ToolboxCategoryAttribute>();
					if (toolboxCategoryAttribute != null) {
						// ORing each flag in turn gives the same result as ORing the whole Filter
						// value at once.
						toolboxCategoryAttribute.Filter.GetFlags().ForEach( flag => { filter |= flag; });
					}
				}
			}

			return filter;
		}
	}
}
