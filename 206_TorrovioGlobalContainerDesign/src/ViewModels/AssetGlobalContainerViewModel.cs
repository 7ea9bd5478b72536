/*
 * Asset-scoped view model for the global container designer that hands all of its services to
 * GlobalContainerViewModel and supplies the asset control as its content. The parameterless
 * constructor fills mComponents with three fixed entries (a folder, a component and a Boolean
 * variable) and takes no services. The injected constructor forwards every dependency to the base
 * class and also keeps the designer index service in this class. GetContentControl resolves
 * IAssetGlobalContainerControl from Container on each call and returns it as a ContentControl.
 */
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;
using Torrovio.Studio.UI.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.Core.UI.Services;
using Torrovio.Shared;
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.GlobalContainer.Design.Models;
using Torrovio.GlobalContainer.Design.Services;
using Torrovio.RobotManager.Services;

namespace Torrovio.GlobalContainer.Design.ViewModels
{
    /// <summary>
    /// Registered with ServiceType.Transient and limited to SupportedContainers.Asset, so the view
    /// model is offered only within the asset container.
    /// </summary>
    [Service(typeof(AssetGlobalContainerViewModel), ServiceType.Transient, SupportedContainers.Asset)]
    public class AssetGlobalContainerViewModel : GlobalContainerViewModel
    {
        /// <summary>
        /// Designer index service.
        /// </summary>
        private IDesignerIndexService mDesignerIndexService;

        #region constructor

        /// <summary>
        /// Takes no services: the only state it sets up is mComponents, built from the hard-coded
        /// list below.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public AssetGlobalContainerViewModel()
        {
            // The list is wrapped in a CollectionViewSource so the UI binds through a view rather
            // than to the collection itself. Each entry gets its own new GlobalContainerModel, and
            // the variable entry differs from the others only in having ComponentType set to
            // Variable by the initializer after construction.
            mComponents = new CollectionViewSource
            {
                Source = new ObservableCollection<GlobalContainerComponentModel>
                {
                    new GlobalContainerComponentModel(new ComponentIdentity("folder1-ABCD1234"), "folder1","Folder", new GlobalContainerFolder() , new GlobalContainerModel()),
                    new GlobalContainerComponentModel(new ComponentIdentity("component1-A1B2C3D4"), "component1","Component", new System.ComponentModel.Component() , new GlobalContainerModel()),
                    new GlobalContainerComponentModel(new ComponentIdentity("variable1-A1B2C3D4"), "variable1", "Boolean", new System.ComponentModel.Component(), new GlobalContainerModel()) {ComponentType = ComponentType.Variable }
                },
            };
        }

        /// <summary>
        /// The arguments passed to base must keep the base constructor's parameter order, because
        /// several of them could otherwise be swapped silently if their types matched.
        /// </summary>
        public AssetGlobalContainerViewModel(IEventAggregator eventAggregator,
                                           IDIProvider provider,
                                           ICommandFactory commandFactory,
                                           IStateChangeService stateChangeService,
                                           IDebuggerService debuggerService,
                                           IDesignerIndexService designerIndexService,
                                           IGlobalContainerService globalContainerService,
                                           IHierarchyHelperService hierarchyHelperService,
                                           ILogger logger,
                                           IDialogService dialogService,
                                           IWorkspaceSettingsManager workspaceSettingsManager,
                                           IComponentInfoService componentInfoService,
                                           IComponentUsagesController componentUsagesController,
                                           INotificationMessageService notificationService,
                                           IMessageService messageService,
                                           IWorkspaceItemGenerator workspaceItemGenerator,
                                           IRobotManagerAIService robotManagerAIService,
                                           ISerializerService serializerService,
                                           ICommandManagerService commandManagerService)
            : base(eventAggregator,
                   provider,
                   commandFactory,
                   stateChangeService,
                   debuggerService,
                   designerIndexService,
                   globalContainerService,
                   hierarchyHelperService,
                   logger,
                   dialogService,
                   workspaceSettingsManager,
                   componentInfoService,
                   componentUsagesController,
                   notificationService,
                   messageService,
                   workspaceItemGenerator,
                   robotManagerAIService,
                   serializerService,
                   commandManagerService)
        {
            // Kept in this class as well as being passed to the base constructor above.
            mDesignerIndexService = designerIndexService;
        }
        #endregion constructor

        #region methods

        protected internal override ContentControl GetContentControl()
        {
            // The as cast gives null instead of throwing when the resolved instance is not a
            // ContentControl, so callers receive null in that case.
            return Container.GetInstance<IAssetGlobalContainerControl>() as ContentControl;
        }
        #endregion methods
    }
}
