/*
 * Keeps the interaction configuration file in step with the designer. The constructor subscribes
 * to component-removed and designer-saved events, so the work happens in those handlers for as
 * long as the instance lives, and Initialize does nothing. When the last interaction dictionary
 * leaves its container, the user is asked, and on consent the configuration file is reported
 * removed to the workspace index. When that same file is saved in an interaction designer, its
 * text is reread and pushed to every config consumer under the global container.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;

using RaltaRix.Interactions.Controls;

using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Core.Shared;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Interactions.Controls.Design.Services
{
    [Service(typeof(IInteractionManagerMonitor), ServiceType.Singleton, SupportedContainers.Studio)]
    public class InteractionManagerMonitor : IInteractionManagerMonitor, IStartupInitialization
    {
        #region Constructors

        public InteractionManagerMonitor(
            IGlobalComponentChangeService globalComponentChangeService,
            IInteractionManagerService interactionManagerService,
            IWorkspaceIndexService workspaceIndexService,
            IMessageService messageService,
            IDesignerIndexService designerIndexService,
            IGlobalContainerHelper globalContainerHelper,
            IHierarchyHelperService hierarchyHelperService,
            IFileService fileService,
            IComponentDictionaryService componentDictionaryService)
        {
            mInteractionManagerService = interactionManagerService;
            mWorkspaceIndexService = workspaceIndexService;
            mMessageService = messageService;
            mGlobalContainerHelper = globalContainerHelper;
            mHierarchyHelperService = hierarchyHelperService;
            mFileService = fileService;
            mComponentDictionaryService = componentDictionaryService;

            // The change service and designer index service are only used for these subscriptions,
            // so they are not stored in fields.
            globalComponentChangeService.ComponentRemoved += GlobalComponentChangeService_ComponentRemoved;
            designerIndexService.DesignerSaved += DesignerIndexService_DesignerSaved;
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public void Initialize()
        {
            // if we're initialized, then we've been created so all is good.
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Method to handle the case where the interaction dictionary is deleted from the designer
        /// we need to remove the Interaction configuration file too.
        /// </summary>
        private void GlobalComponentChangeService_ComponentRemoved(object sender, ComponentEventArgs e)
        {
            // Removals of any other kind of component are ignored.
            var component = e.Component as IInteractionDictionary;
            if (component == null)
            {
                return;
            }

            // check if there are other interaction dictionaries on the canvas, if there are return.
            if (component.Site == null || component.Site.Container.Components.Cast<IComponent>().Any(c => c is IInteractionDictionary))
            {
                return;
            }

            // The configuration file path comes from the manager service, not from the removed
            // component.
            string interactionFile = mInteractionManagerService.GetInteractionConfigurationFile();

            // if the user doesn't want to delete the interaction file, leave it alone
            if (!mMessageService.ShowMessageConfirmation(
                $"Component {e.Component.Site.Name} has been deleted.\r\n\r\nWould you like to delete the associated '{Path.GetFileName(interactionFile)}'?"))
            {
                return;
            }

            // This call to the workspace index is the only action this method takes once the user
            // confirms.
            mWorkspaceIndexService.NotifyFileRemoved(interactionFile);
        }

        /// <summary>
        /// Method to handle the case where the interaction configuration file changes and needs to push
        /// the new interaction configuration file to the designer
        /// </summary>
        private void DesignerIndexService_DesignerSaved(object sender, FileInformationEventArgs e)
        {
            // Saves of other designer types return at once.
            if (e.FileInfo.Type != DesignerType.Interaction)
            {
                return;
            }

            var interactionFile = mInteractionManagerService.GetInteractionConfigurationFile();
            // A case-insensitive comparison means "C:\Proj\Config.xml" and "c:\proj\config.xml"
            // count as the same file, while any other interaction file is ignored.
            if (!e.FileInfo.Path.Equals(interactionFile, System.StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // The global container's design component is the root whose descendants are searched.
            var containerId = mGlobalContainerHelper.GetGlobalContainerId(true);
            var container = mComponentDictionaryService.GetDesignComponent(containerId, true);

            // This query is deferred, so the filter is evaluated once for Any and again for
            // ForEach.
            var interactionConfigConsumers = mHierarchyHelperService.GetAllChildren(container)
                .Where(c => c is IInteractionConfigConsumer)
                .Cast<IInteractionConfigConsumer>();

            // Returning here avoids reading the file when nothing consumes it.
            if (!interactionConfigConsumers.Any())
            {
                return;
            }

            // The file is read once, and the same text goes to every consumer.
            var interactionXml = mFileService.ReadAllText(interactionFile);

            interactionConfigConsumers.ForEach(c => c.RefreshConfiguration(interactionXml));
        }

        #endregion

        #region Private Members

        /// <summary>
        /// These dependencies are captured once in the constructor and are only read afterwards.
        /// </summary>
        private readonly IInteractionManagerService mInteractionManagerService;

        private readonly IWorkspaceIndexService mWorkspaceIndexService;

        private readonly IMessageService mMessageService;

        private readonly IGlobalContainerHelper mGlobalContainerHelper;

        private readonly IHierarchyHelperService mHierarchyHelperService;

        private readonly IFileService mFileService;

        private readonly IComponentDictionaryService mComponentDictionaryService;

        #endregion
    }
}
