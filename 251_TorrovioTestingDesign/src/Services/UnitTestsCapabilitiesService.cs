/*
 * Decides whether a workspace file may hold unit tests and whether it can be tested as an
 * automation. Support requires the file to be outside special workspace paths, and every container
 * enclosing it, walked from the innermost outward, must report unit-test support. Testability
 * requires a design-type automation file whose component has an entry point, found either directly
 * on an automator or among a design type's children.
 */
using System;
using System.ComponentModel;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.Shared;
using Torrovio.Core.ComponentServices;
using RaltaRix.Reflection;
using Torrovio.Shared;
using RaltaRix.Automation;
using System.Linq;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Provides implementation for checking the capabilities of the unit tests
    /// </summary>
    [Service(typeof(IUnitTestsCapabilitiesService), ServiceType.Singleton, SupportedContainers.All)]
    public class UnitTestsCapabilitiesService : IUnitTestsCapabilitiesService
    {
        /// <summary>
        /// All collaborators are injected once, and the class keeps no other state, so as a
        /// singleton it answers every caller through these services.
        /// </summary>
        private readonly IWorkspaceSpecialPathService mWorkspaceSpecialPathService;
        private readonly IWorkspaceContainerService mWorkspaceContainerService;
        private readonly ICapabilitiesService mCapabilitiesService;
        private readonly IFileSupportService mFileSupportService;
        private readonly IComponentIndexService mComponentIndexService;
        private readonly IHierarchyHelperService mHierarchyHelperService;
        private readonly IReflectorService mReflectorService;
        private readonly IFileService mFileService;

        public UnitTestsCapabilitiesService(IWorkspaceSpecialPathService workspaceSpecialPathService,
                                            IWorkspaceContainerService workspaceContainerService,
                                            ICapabilitiesService capabilitiesService,
                                            IFileSupportService fileSupportService,
                                            IComponentIndexService componentIndexService,
                                            IHierarchyHelperService hierarchyHelperService,
                                            IReflectorService reflectorService,
                                            IFileService fileService)
        {
            mWorkspaceSpecialPathService = workspaceSpecialPathService;
            mWorkspaceContainerService = workspaceContainerService;
            mCapabilitiesService = capabilitiesService;
            mFileSupportService = fileSupportService;
            mComponentIndexService = componentIndexService;
            mHierarchyHelperService = hierarchyHelperService;
            mReflectorService = reflectorService;
            mFileService = fileService;
        }

        /// <summary>
        /// Determines if the specified file supports unit tests
        /// </summary>
        /// <param name="file">The workspace file to check</param>
        /// <returns>True if the specified file supports unit tests, otherwise false</returns>
        public bool SupportsUnitTests(FileInformation file)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            // Files under a special path never support unit tests, whatever their containers
            // allow.
            if (mWorkspaceSpecialPathService.IsUnderSpecialPath(file.Path))
            {
                return false;
            }

            FileInformation containerFile = mWorkspaceContainerService.GetContainerFileByPath(file.Path);
            // Each pass checks one container, then moves to the container that encloses it. Any
            // unsupported container ends the walk with false; the walk returns true when no
            // further container is found.
            while (containerFile != null)
            {
                if (!mCapabilitiesService.SupportsUnitTests(containerFile.Path))
                {
                    return false;
                }

                string parentFolderPath = mFileService.GetDirectoryName(containerFile.Path);
                FileInformation parentFolderContainer = mWorkspaceContainerService.GetContainerFileByPath(parentFolderPath);

                //Handle the case where the parent folder is a container since the check containerFile != parentFolderContainer is not enough in this scenario.
                if (containerFile == parentFolderContainer)
                {
                    // When the container's own directory resolves back to the same container, the
                    // lookup climbs one more directory. Without this step the loop would keep
                    // finding the same container and never end.
                    parentFolderPath = mFileService.GetDirectoryName(parentFolderPath);
                    containerFile = mWorkspaceContainerService.GetContainerFileByPath(parentFolderPath);
                }
                else
                {
                    containerFile = parentFolderContainer;
                }
            }
            return true;
        }

        /// <summary>
        /// Determines if the specified file is testable as an automation
        /// </summary>
        /// <param name="file">The workspace file to check</param>
        /// <returns>True if the specified file is testable as an automation, otherwise false</returns>    
        public bool IsAutomationTestable(FileInformation file)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            // Both the designer type and the file type must match. A Design file of any other
            // known file type is rejected before its component is loaded.
            if ((file.Type != DesignerType.Design) || (mFileSupportService.GetFileType(file.Path) != KnownFileType.Automation))
            {
                return false;
            }

            // The component is resolved from the file's Id through the component index.
            IComponent component = mComponentIndexService.GetInstance(new ComponentIdentity(file.Id));

            if (component is IAutomator automator)
            {
                // An automator is testable only when it exposes an entry point.
                return (automator.GetEntryPoint() != null);
            }

            if (component is DesignComponentTypeInfo designType)
            {
                // For a design type, one child whose fundamental type is EntryPoint is enough. A
                // component of any other kind falls through and is not testable.
                return mHierarchyHelperService.GetChildren(designType).Any(comp => mReflectorService.GetFundamentalTypeFromInstance(comp) == typeof(EntryPoint));
            }

            return false;
        }
    }
}
