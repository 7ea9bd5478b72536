/*
 * Drives the warning banner of the documentation help view: whether it shows, which message it
 * shows, and the button text. The choice depends on the connection mode and on the connection
 * state that the buddy UI service reports. The banner is recomputed on server Connected and
 * Disconnected events, on connection mode changes, and once in InitializeControl.
 * InitializeControl reads the configuration and switches to Demonstration mode when demo mode is
 * enabled. The button opens the change server dialog, and the close command publishes a closed
 * message. Dispose unsubscribes from both services.
 */
namespace Torrovio.AI.Design.ViewModels
{
    using Torrovio.AI.Design.Models;
    using Torrovio.AI.Design.Services;
    using Torrovio.Core.Services;
    using Torrovio.Core.Shared.ViewModels;
    using Torrovio.Design.Messages;
    using Torrovio.Design.Services;
    using Torrovio.Design.Windows;
    using Torrovio.RaltaRix;
    using Torrovio.Shared;
    using Torrovio.Studio.Shared;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Input;
    using IControlInitializer = Torrovio.Core.Shared.Services.IControlInitializer;
    using ICommandFactory = Torrovio.Core.Shared.Services.ICommandFactory;
    using DialogService = Torrovio.Core.Shared.Services.IDialogService;

    [Service(typeof(BuddyViewModel), ServiceType.Singleton, SupportedContainers.StudioCommand)]
    public class BuddyViewModel : ModelBindableBase, IControlInitializer, IDisposable
    {
        /// <summary>
        /// Banner and button texts form two pairs. UpdateWarningVisibility always sets a message
        /// together with its matching button text.
        /// </summary>
        private const string CONFIGURESERVER_WARNINGBANNER = "There is no active server connection available.";
        private const string CHANGESERVER_WARNINGBANNER = "Active server connection doesn't support the documentation help.";
        private const string CHANGESERVER_BUTTON = "Change server...";
        private const string CONFIGURESERVER_BUTTON = "Configure...";

        private readonly DialogService mDialogService;

        private readonly IBuddyUIService mBuddyUIService;

        /// <summary>
        /// Nullable because Dispose clears it.
        /// </summary>
        private IServerConnectionService? mServerConnectionService;

        private readonly IBuddyConfigService mBuddyConfigService;
        /// <summary>
        /// Read in InitializeControl. Only DemoModeConfigModel.Enabled is used.
        /// </summary>
        private BuddyConfigSectionModel mBuddyConfigModel;
        private IBuddyConnectionService? mBuddyConnectionService;

        private readonly IEventAggregator mEventAggregator;
        /// <summary>
        /// Stays RMServer until the configuration or a ConnectionModeChanged event changes it.
        /// </summary>
        private BuddyConnectionMode mConnectionMode = BuddyConnectionMode.RMServer;

        private string mWarningMessage;
        private string mServerButtonContent;
        private Visibility mWarningVisibility = Visibility.Collapsed;


        /// <summary>
        /// Shows the not-connected banner without any services. The commands stay null and no
        /// events are subscribed, so only the properties can be used.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public BuddyViewModel()
        {
            WarningVisibility = Visibility.Visible;
            WarningMessage = CONFIGURESERVER_WARNINGBANNER;
            ServerButtonContent = CONFIGURESERVER_BUTTON;
        }

       /// <summary>
        /// Initializes a new instance of the <see cref="BuddyViewModel"/> class.
        /// </summary>
        /// <param name="diProvider">Service container</param>
        /// <param name="commandFactory">ICommandFactory instance</param>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="buddyUiService">The buddy UI service.</param>
        /// <param name="serverConnectionService">The server connection service.</param>
        /// <param name="buddyConfigService">The buddy config service.</param>
        /// <param name="buddyConnectionService">The buddy connection service.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        public BuddyViewModel(IDIProvider diProvider, ICommandFactory commandFactory, DialogService dialogService, IBuddyUIService buddyUiService, IServerConnectionService serverConnectionService, IBuddyConfigService buddyConfigService, IBuddyConnectionService buddyConnectionService, IEventAggregator eventAggregator) : base(diProvider)
        {
            this.mDialogService = dialogService;
            this.mBuddyUIService = buddyUiService;
            this.mServerConnectionService = serverConnectionService;
            this.mBuddyConfigService = buddyConfigService;
            this.mBuddyConnectionService = buddyConnectionService;
            this.mEventAggregator = eventAggregator;

            this.ChangeServerCommand = commandFactory.CreateCommand(ChangeServerExecute, null);
            this.CloseCommand = commandFactory.CreateCommand(CloseExecute, null);

            // Subscribed before InitializeControl runs, so events that arrive earlier are judged
            // with the default RMServer mode.
            this.mServerConnectionService.Connected += this.ServerConnectionService_OnConnected;
            this.mServerConnectionService.Disconnected += this.ServerConnectionService_OnDisconnected;
            this.mBuddyConnectionService.ConnectionModeChanged += this.OnConnectionModeChanged;
        }

        /// <summary>
        /// Initializes control.
        /// </summary>
        /// <param name="arguments">Control arguments</param>
        public void InitializeControl(object arguments = null)
        {
            // The mode is only ever switched to Demonstration here and never back. Calling this
            // again with demo disabled keeps the previous mode.
            this.mBuddyConfigModel = this.mBuddyConfigService.GetConfigModel();

            if (this.mBuddyConfigModel.DemoModeConfigModel.Enabled)
            {
                this.mConnectionMode = BuddyConnectionMode.Demonstration;
            }

            // Sets the initial banner state. Before this call, the fields keep their defaults:
            // collapsed, with no message.
            this.UpdateWarningVisibility();
        }

        /// <summary>
        /// Gets the change server command.
        /// </summary>
        public ICommand ChangeServerCommand { get; }

        /// <summary>
        /// Gets the close command
        /// </summary>
        public ICommand CloseCommand { get; }

        /// <summary>
        /// Gets or sets the content of the Warning Message.
        /// </summary>
        public string WarningMessage
        {
            get
            {
                return this.mWarningMessage;
            }

            set
            {
                this.mWarningMessage = value;
                // Change notification is raised on every assignment, even when the value is the
                // same.
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the content of the Server Button.
        /// </summary>
        public string ServerButtonContent
        {
            get
            {
                return this.mServerButtonContent;
            }

            set
            {
                this.mServerButtonContent = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets the value that indicates can the warning be visible.
        /// </summary>
        public Visibility WarningVisibility
        {
            get
            {
                return this.mWarningVisibility;
            }

            set
            {
                this.mWarningVisibility = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Executes the command which shows Change server dialog.
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        protected internal void ChangeServerExecute(object parameter)
        {
            // A false result from the dialog means nothing else happens.
            if (!this.mDialogService.ShowDialog<ChangeServerWindow, bool>(null!))
            {
                return;
            }

            // This re-announces the current value without calling UpdateWarningVisibility. The
            // banner is recomputed only by the connection event handlers.
            this.RaisePropertyChanged(nameof(this.WarningVisibility));
        }

        /// <summary>
        /// Executes the command which closes the dialog.
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        protected internal void CloseExecute(object parameter)
        {
            // The Enter key publishes the message with the "Operation cancelled." text. Any other
            // parameter, including null, publishes the default message.
            if (parameter is Key && (Key)parameter == Key.Enter)
            {
                this.mEventAggregator.SendMessage(new BuddyViewModelClosedMessage("Operation cancelled."));
            }
            else
            {
                this.mEventAggregator.SendMessage(new BuddyViewModelClosedMessage());
            }
        }

       /// <summary>
        /// Disposes this object.
        /// </summary>
        public void Dispose()
        {
            // Each service is nulled after unsubscribing, so a second Dispose does nothing.
            if (this.mServerConnectionService != null)
            {
                this.mServerConnectionService.Connected -= this.ServerConnectionService_OnConnected;
                this.mServerConnectionService.Disconnected -= this.ServerConnectionService_OnDisconnected;
                this.mServerConnectionService = null;
            }

            if (this.mBuddyConnectionService != null)
            {
                this.mBuddyConnectionService.ConnectionModeChanged -= this.OnConnectionModeChanged;
                this.mBuddyConnectionService = null;
            }
        }

        private void ServerConnectionService_OnConnected(object sender, EventArgs e)
        {
            this.UpdateWarningVisibility();
        }

        private void ServerConnectionService_OnDisconnected(object sender, EventArgs e)
        {
            this.UpdateWarningVisibility();
        }

        /// <summary>
        /// Mode changes take effect immediately and override the value set from configuration.
        /// </summary>
        private void OnConnectionModeChanged(object sender, BuddyConnectionMode mode)
        {
            this.mConnectionMode = mode;
            this.UpdateWarningVisibility();
        }

        /// <summary>
        /// Precedence: Demonstration mode hides the banner whatever the connection state. Otherwise
        /// "not connected" is checked before "help unavailable". For example, a connected server
        /// without documentation help shows CHANGESERVER_WARNINGBANNER with "Change server...".
        /// </summary>
        private void UpdateWarningVisibility()
        {
            if (this.mConnectionMode == BuddyConnectionMode.Demonstration)
            {
                this.WarningVisibility = Visibility.Collapsed;
                return;
            }

            // Message and button text are set before visibility, so the banner never appears with
            // stale text.
            if (!this.mBuddyUIService.IsConnected)
            {
                this.WarningMessage = CONFIGURESERVER_WARNINGBANNER;
                this.ServerButtonContent = CONFIGURESERVER_BUTTON;
                this.WarningVisibility = Visibility.Visible;
            }
            else if (!this.mBuddyUIService.IsBuddyAIAvailable)
            {
                this.WarningMessage = CHANGESERVER_WARNINGBANNER;
                this.ServerButtonContent = CHANGESERVER_BUTTON;
                this.WarningVisibility = Visibility.Visible;
            }
            else
            {
                this.WarningVisibility = Visibility.Collapsed;
            }
        }
    }
}
