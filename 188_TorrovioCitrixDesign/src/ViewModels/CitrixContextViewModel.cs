/*
 * Backs the Citrix context designer. It keeps the selected connection type in sync with the
 * underlying ICitrixContext and reports each change to the designer's component change service.
 * The change service is fetched in InitializeDesignerHost, which therefore must run before
 * SelectedConnectionType is set. The view model also listens to the workspace index and clears the
 * context's ICA adapter when that adapter's file is removed. The two filter strings are exposed
 * for the view to bind against.
 */
namespace Torrovio.Citrix.Design.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    using Torrovio.Citrix.Design.Services;
    using Torrovio.Core.Shared;
    using Torrovio.Core.Shared.Services;
    using Torrovio.Core.UI.Services;
    using Torrovio.Design.ViewModels;
    using Torrovio.RaltaRix;
    using Torrovio.RaltaRix.Citrix;
    using Torrovio.Shared;
    using Torrovio.Studio.Exports;
    using Torrovio.Studio.Shared;
    using Torrovio.Studio.Shared.Extensions;

    using Telerik.Windows.Data;

    [Service(typeof(CitrixContextViewModel), ServiceType.Singleton, SupportedContainers.RaltaRix)]
    public class CitrixContextViewModel : DesignComponentViewModel
    {
        /// <summary>
        /// Guards Dispose so the FileRemoved handler is detached only once, even if Dispose is
        /// called repeatedly.
        /// </summary>
        private bool mDisposing = false;

        private CitrixConnectionType mSelectedConnectionType;

        private IComponentChangeService mComponentChangeService;

        private readonly IWorkspaceIndexService mWorkspaceIndexService;

        private string mCitrixContextFilter;

        private string mConnectionTypeFilter;

        /// <summary>
        /// Initializes a new instance of the <see cref="CitrixContextViewModel"/> class.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public CitrixContextViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CitrixContextViewModel"/> class.
        /// </summary>
        public CitrixContextViewModel(
            IEventAggregator eventAggregator, 
            IDIProvider diProvider, 
            ICommandFactory commandFactory, 
            IStateChangeService stateChangeService,
            IDebuggerService debuggerService,
            IDesignerIndexService designerIndexService,
            ILogger logger,
            IWorkspaceSettingsManager workspaceSettingsManager,
            INotificationMessageService notificationService,
            IWorkspaceIndexService workspaceIndexService,
            ICommandManagerService commandManagerService)
            : base(
                eventAggregator, 
                diProvider, 
                commandFactory, 
                stateChangeService,
                debuggerService,
                designerIndexService,
                workspaceSettingsManager,
                logger,
                notificationService,
                commandManagerService)
        {
            this.mWorkspaceIndexService = workspaceIndexService;
            // The subscription lives until Dispose; without the detach the index service would
            // keep this singleton's handler alive.
            this.mWorkspaceIndexService.FileRemoved += this.WorkspaceIndexService_FileRemoved;

            this.SupportsObjectExplorer = false;
            this.SupportsToolbox = false;
        }

        public override void Dispose()
        {
            // The first call detaches the handler; base.Dispose still runs on every call.
            if (!this.mDisposing)
            {
                this.mDisposing = true;

                this.mWorkspaceIndexService.FileRemoved -= this.WorkspaceIndexService_FileRemoved;
            }

            base.Dispose();
        }

        protected override void InitializeDesignerHost()
        {
            base.InitializeDesignerHost();

            // Must come first: the SelectedConnectionType setter below uses this service, and it
            // would be null before this line.
            mComponentChangeService = ((IComponent)this.DesignComponent).Site.GetService<IComponentChangeService>(true);

            // An Unknown stored type is not copied in, so the field keeps its default and the
            // setter runs no change notification.
            if (!this.CitrixContext.CitrixConnectionType.Equals(CitrixConnectionType.Unknown))
                SelectedConnectionType = this.CitrixContext.CitrixConnectionType;

            CitrixContextFilter = "Main";
            // The filter is the enum member's name, for example the text of whatever
            // SelectedConnectionType holds after the step above.
            ConnectionTypeFilter = SelectedConnectionType.ToString();

            this.PropertyGridVisibility = Visibility.Collapsed;
        }

        protected override ContentControl InitializeDesignComponentView()
        {
            return this.Container.GetInstance<ICitrixContextControl>() as ContentControl;
        }

        protected override System.ComponentModel.IComponent InitializeLegacyDesignComponentView()
        {
            return null;
        }

        #region properties

        public EnumDataSource CitrixConnectionTypeSource
        {
            get
            {
                // A new source object is created on every read of the property.
                EnumDataSource source = new EnumDataSource();
                source.EnumType = typeof(CitrixConnectionType);

                return source;
            }
        }

        /// <summary>
        /// Casts on each access; a DesignComponent that does not implement ICitrixContext throws
        /// InvalidCastException.
        /// </summary>
        public ICitrixContext CitrixContext => (ICitrixContext)this.DesignComponent;

        public CitrixConnectionType SelectedConnectionType
        {
            get { return mSelectedConnectionType; }
            set
            {
                // Equal values return early, so no change event or filter update fires for a no-op
                // assignment.
                if (mSelectedConnectionType == value) return;

                var old = mSelectedConnectionType;

                mSelectedConnectionType = value;

                CitrixContext.CitrixConnectionType = value;
                RaisePropertyChanged(nameof(SelectedConnectionType));

                // Looks up the descriptor for the context's CitrixConnectionType property. The
                // change service then receives the old and new values, which lets the designer
                // treat the edit as a component change.
                var prop = TypeDescriptor.GetProperties(this.DesignComponent)[nameof(ICitrixContext.CitrixConnectionType)];
                mComponentChangeService.OnComponentChanged(this.DesignComponent, prop, old, mSelectedConnectionType);

                ConnectionTypeFilter = SelectedConnectionType.ToString();
            }
        }

        public string CitrixContextFilter
        {
            get => mCitrixContextFilter;
            set
            {
                mCitrixContextFilter = value;
                RaisePropertyChanged(nameof(CitrixContextFilter));
            }
        }

        public string ConnectionTypeFilter
        {
            get { return mConnectionTypeFilter; }
            set
            {
                mConnectionTypeFilter = value;
                RaisePropertyChanged(nameof(ConnectionTypeFilter));
            }
        }
        #endregion

        private void WorkspaceIndexService_FileRemoved(object sender, FileInformationEventArgs e)
        {
            // Only removals of design component XML files can affect the adapter reference, so
            // other files are ignored.
            if (e.FileInfo == null || e.FileInfo.Type != DesignerType.DesignComponentXml)
                return;

            // Compares the adapter's id as text with the removed file's id. A context with no
            // adapter yields null here and never matches.
            if (this.CitrixContext.IcaAdapter?.AdapterId.ToString() == e.FileInfo.Id)
            {
                this.CitrixContext.IcaAdapter = null;
            }
        }
    }
}
