namespace Torrovio.AI.Design.Services
{
    using global::RaltaRix.Server;
    using Torrovio.Autopilot.Design.Capabilities;
    using Torrovio.Autopilot.Design.Capabilities.DocumentationHelp;
    using Torrovio.Core.Services;
    using Torrovio.RaltaRix;
    using Torrovio.Shared;
    using Torrovio.Studio.Shared;

    /// <summary>
    /// The state of Buddy (the documentation help) for the studio: the server connection, whether the server
    /// answers Buddy questions (its "buddyQuestion" endpoint), and its window, the autopilot window with the
    /// documentation help in it.
    /// </summary>
    [Service(typeof(IBuddyUIService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class BuddyUIService : IBuddyUIService
    {
        private readonly IServerConnectionService mServerConnectionService;
        private readonly IRobotManagerEndpointsService mRobotManagerEndpointsService;
        private readonly IAutopilotService mAutopilotService;
        private readonly ICapabilityExecutor mCapabilityExecutor;
        private readonly IDIProvider mDIProvider;

        public BuddyUIService(IServerConnectionService serverConnectionService, IRobotManagerEndpointsService robotManagerEndpointsService,
            IAutopilotService autopilotService, ICapabilityExecutor capabilityExecutor, IDIProvider diProvider)
        {
            this.mServerConnectionService = serverConnectionService;
            this.mRobotManagerEndpointsService = robotManagerEndpointsService;
            this.mAutopilotService = autopilotService;
            this.mCapabilityExecutor = capabilityExecutor;
            this.mDIProvider = diProvider;
        }

        public bool IsEnabled => this.mAutopilotService.IsEnabled;

        public bool IsConnected => this.mServerConnectionService.IsConnected;

        public bool IsBuddyAIAvailable => this.IsConnected
            && this.mRobotManagerEndpointsService.HasEndPoint(this.mServerConnectionService.ServerUrl, RobotManagerEndpointHelper.EndpointNames.BUDDY_AI);

        public void ShowBuddyWindow()
        {
            this.mAutopilotService.ShowWindow(true);
            if (!this.mCapabilityExecutor.ExecutionInProgress)
            {
                this.mCapabilityExecutor.Execute(this.mDIProvider.GetInstance<IDocumentationHelpHistoryCapability>());
            }
        }
    }
}
