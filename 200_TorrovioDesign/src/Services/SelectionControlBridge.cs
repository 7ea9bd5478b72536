/*
 * Answers hierarchy and global-container queries for components by combining the hierarchy helper,
 * component info, workspace index, file support, component dictionary and global container helper
 * services. Child lookups take all descendants from the hierarchy helper, with optional filtering
 * by the type the component info service reports. The global container is found either by scanning
 * workspace files for one of the global container file type, or by asking the global container
 * helper for the container that belongs to a given component.
 */
using System.ComponentModel;
using RaltaRix.ApplicationFramework.StartMyDay;
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services
{
    [Service(typeof(ISelectionControlBridge), ServiceType.Persistent, SupportedContainers.Studio)]
    public class SelectionControlBridge : ISelectionControlBridge
    {
        #region Fields

        private readonly IHierarchyHelperService mHierarchyHelperService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IFileSupportService mFileSupportService;
        private readonly ILogger mLogger;
        private readonly IGlobalContainerHelper mGlobalContainerHelper;


        #endregion

        public SelectionControlBridge(IHierarchyHelperService hierarchyHelperService,
                                      IComponentInfoService componentInfoService,
                                      IComponentDictionaryService componentDictionaryService,
                                      IWorkspaceIndexService workspaceIndexService,
                                      IFileSupportService fileSupportService,
                                      ILogger logger,
                                      IGlobalContainerHelper globalContainerHelper)
        {
            mHierarchyHelperService = hierarchyHelperService;
            mComponentInfoService = componentInfoService;
            mComponentDictionaryService = componentDictionaryService;
            mWorkspaceIndexService = workspaceIndexService;
            mFileSupportService = fileSupportService;
            mLogger = logger;
            mGlobalContainerHelper = globalContainerHelper;
        }

        /// <summary>
        /// A null component throws ArgumentNullException; otherwise the hierarchy helper's result
        /// is returned as is.
        /// </summary>
        public IEnumerable<IComponent> GetChildComponents(IComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }

            return mHierarchyHelperService.GetAllChildren(component);
        }

        public IEnumerable<IComponent> GetChildComponentsByType(IComponent component, Type type)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }

            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Filtering is deferred, so the type check runs only when the result is enumerated.
            // IsAssignableFrom makes components whose reported type is the given type, a subtype
            // or an implementation all match.
            return mHierarchyHelperService.GetAllChildren(component).Where(c => { return type.IsAssignableFrom(mComponentInfoService.GetComponentType(c)); });
        }

        /// <summary>
        /// Not part of the bridge interface; it finds a global container from the workspace files
        /// alone, without a starting component.
        /// </summary>
        public IDesignComponent GetGlobalContainer()
        {
            IDesignComponent globalComponent = null;
            // Takes the id of the first workspace file whose file type is GlobalContainer; if
            // several exist, the rest are ignored.
            string globalContainerComponentId = mWorkspaceIndexService.GetAllFiles().Where(f => { return mFileSupportService.GetFileType(f.Path) == KnownFileType.GlobalContainer; }).Select(f => { return f.Id; })
                                                                        .FirstOrDefault();

            // With no such file, a warning is logged and null is returned instead of throwing.
            if (!string.IsNullOrEmpty(globalContainerComponentId))
            {
                globalComponent = mComponentDictionaryService?.GetDesignComponent(new ComponentIdentity(globalContainerComponentId), true);
            }
            else
            {
                mLogger.LogWarning<SelectionControlBridge>(StudioLoggerConsts.GLOBAL_CONTAINER, "GetGlobalContainer: Unable to find a Global Container component.");
            }

            return globalComponent;
        }

        #region ISelectionControlBridge Members

        /// <summary>
        /// A null or empty id throws ArgumentNullException, while a component with no global
        /// container gives null rather than an exception.
        /// </summary>
        public IDesignComponent GetGlobalContainer(ComponentIdentity designComponentId)
        {
            if (ComponentIdentity.IsNullOrEmpty(designComponentId))
            {
                throw new ArgumentNullException(nameof(designComponentId));
            }

            var parentId = mGlobalContainerHelper.GetGlobalContainerId(designComponentId);

            if (ComponentIdentity.IsNullOrEmpty(parentId))
            {
                return null;
            }

            // The helper's parent id is resolved to its design component in the component
            // dictionary.
            return mComponentDictionaryService.GetDesignComponent(parentId, true);
        }

        #endregion
    }
}
