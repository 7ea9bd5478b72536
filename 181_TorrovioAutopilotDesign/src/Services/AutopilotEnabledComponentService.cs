/*
 * Builds the list of project components Autopilot can work with, from two sources. First, every
 * workspace file classified as Adapter or TextAdapter becomes an Application component identified
 * by its file id. Then the enabled type list is resolved into runtime types. Each global component
 * whose type is in that map becomes a component with the mapped task type under the global
 * container's id. Types that fail to resolve are logged and skipped, so only the globals of those
 * types are left out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Autopilot.Design.Services
{
    [Service(typeof(IAutopilotEnabledComponentService), ServiceType = ServiceType.Cached)]
    public class AutopilotEnabledComponentService : IAutopilotEnabledComponentService
    {
        private readonly IAutopilotEnabledTypeLoaderService mAutopilotEnabledTypeLoaderService;
        private readonly IGlobalContainerHelper mGlobalContainerHelper;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IFileSupportService mFileSupportService;
        private readonly IStudioScopedAutomationHelper mStudioScopedAutomationHelper;
        private readonly ITypeResolutionService mTypeResolutionService;
        private readonly ILogger mLogger;

        public AutopilotEnabledComponentService(IAutopilotEnabledTypeLoaderService autopilotEnabledTypeLoaderService, IGlobalContainerHelper globalContainerHelper, 
            IComponentInfoService componentInfoService, IWorkspaceIndexService workspaceIndexService, IFileSupportService fileSupportService,
            IStudioScopedAutomationHelper studioScopedAutomationHelper, ITypeResolutionService typeResolutionService, ILogger logger)
        {
            mAutopilotEnabledTypeLoaderService = autopilotEnabledTypeLoaderService;
            mGlobalContainerHelper = globalContainerHelper;
            mComponentInfoService = componentInfoService;
            mWorkspaceIndexService = workspaceIndexService;
            mFileSupportService = fileSupportService;
            mStudioScopedAutomationHelper = studioScopedAutomationHelper;
            mTypeResolutionService = typeResolutionService;
            mLogger = logger;
        }

        public IReadOnlyList<ProjectComponent> GetAutopilotEnabledComponents()
        {
            List<ProjectComponent> components = new();

            // Get project file(s), i.e. applications and libraries
            foreach (var projectFile in mWorkspaceIndexService.GetAllFiles())
            {
                KnownFileType type = mFileSupportService.GetFileType(projectFile.Path);
                // Files of every other type are skipped.
                if(type != KnownFileType.Adapter && type != KnownFileType.TextAdapter)
                    continue;

                // The same identity is passed as the component id and as its container, so an
                // application is its own container.
                ComponentIdentity torrovioId = new ComponentIdentity(projectFile.Id);
                // The display name is the scope-qualified name of the file id rather than its
                // path.
                string fullName = mStudioScopedAutomationHelper.GetScopeQualifiedName(projectFile.Id);
                
                components.Add(new ProjectComponent(
                    fullName,
                    torrovioId,
                    ComponentTaskType.Application,
                    torrovioId));
            }

            // Get Autopilot enabled component(s), such as the ExcelConnector
            var enabledTypes = mAutopilotEnabledTypeLoaderService.GetModel();

            // With no enabled types, globals are never scanned and the result holds only
            // applications.
            if(enabledTypes.Count > 0)
            {
                // Create a map for quick lookups
                Dictionary<Type, ComponentTaskType> enabledTypeMap = new();
                // Assigning through the indexer means that when two entries resolve to the same
                // type, the later entry's task type wins.
                foreach (var item in enabledTypes)
                {
                    // With throwOnError set to false, an unknown type name gives null instead of
                    // an exception.
                    Type type = mTypeResolutionService.GetType(item.FullyQualifiedType, false);
                    if (type != null)
                    {
                        // Store the type with its task type for quick lookups
                        enabledTypeMap[type] = item.TaskType;
                    }
                    else
                    {
                        // An unresolved entry is only logged; the remaining entries are still
                        // mapped.
                        mLogger.LogError<AutopilotEnabledComponentService>(StudioLoggerConsts.AUTOPILOT, $"Failed to resolve type '{item.FullyQualifiedType}'.");
                    }
                }

                // Fetched once, outside the loop, and used as the container id of every global
                // added below.
                ComponentIdentity globalId = mGlobalContainerHelper.GetGlobalContainerId(true);

                // Iterate through global component(s)
                foreach (IComponent global in mGlobalContainerHelper.GetGlobalComponents())
                {
                    Type globalType = mComponentInfoService.GetComponentType(global);

                    // Globals whose type cannot be determined or is not in the map are skipped.
                    if(globalType == null || !enabledTypeMap.TryGetValue(globalType, out var taskType))
                        continue;

                    // Get the name of the global
                    string globalName = global.Site?.Name ?? globalType.Name;
                    // The name above falls back to the type's simple name for a global with no
                    // site; the id comes from the component info service, not from the site.
                    var globalTorrovioId = mComponentInfoService.GetUniqueId(global);

                    components.Add(new ProjectComponent(globalName, globalTorrovioId, taskType, globalId));
                }
            }

            // Applications always come before globals in the list; with nothing found, the result
            // is an empty list, not null.
            return components;
        }
    }
}
