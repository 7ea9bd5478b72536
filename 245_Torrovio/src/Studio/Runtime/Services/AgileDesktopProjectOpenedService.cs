/*
 * Warns the user when an opened project's settings say it needs AgileDesktop but the controller
 * reports the product as unavailable. The constructor subscribes to the workspace index's Opened
 * event, so the check runs on every workspace open. Dispose unsubscribes and nulls the reference,
 * so a second call does nothing. The handler reads the project setting and checks availability. It
 * then queues the message on a background task that hands it to the UI thread to show.
 */
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Settings;

namespace Torrovio.Studio.Runtime.Services
{
    [Service(typeof(IAgileDesktopProjectOpenedService), ServiceType.Singleton, SupportedContainers.DesignRunActiveLink)]
    public class AgileDesktopProjectOpenedService : IAgileDesktopProjectOpenedService, IStartupInitialization
    {
        /// <summary>
        /// Project setting key. Its boolean value marks the project as requiring the desktop
        /// product.
        /// </summary>
        private const string AGILE_DESKTOP = "AgileDesktop";

        private IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IProjectSettingsService mProjectSettingsService;
        private readonly IAgileDesktopController mAgileDesktopController;
        private readonly IMessageService mMessageService;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        private readonly ITaskRunner mTaskRunner;

        public AgileDesktopProjectOpenedService(IWorkspaceIndexService workspaceIndexService, IProjectSettingsService projectSettingsService, IAgileDesktopController agileDesktopController, IMessageService messageService, IUIThreadInvoker uiThreadInvoker, ITaskRunner taskRunner)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mProjectSettingsService = projectSettingsService;
            mAgileDesktopController = agileDesktopController;
            mMessageService = messageService;
            mUIThreadInvoker = uiThreadInvoker;
            mTaskRunner = taskRunner;
            mWorkspaceIndexService.Opened += WorkspaceIndexService_Opened;
        }

        public void Dispose()
        {
            if (mWorkspaceIndexService != null)
            {
                mWorkspaceIndexService.Opened -= WorkspaceIndexService_Opened;
                mWorkspaceIndexService = null;
            }
        }

        /// <summary>
        /// Does nothing, because the event subscription is already made in the constructor.
        /// </summary>
        public void Initialize()
        {
            //nop
        }

        private void WorkspaceIndexService_Opened(object sender, WorkspaceOpenedEventArgs e)
        {
            // A missing setting is treated the same as false, so GetSettingValue is only called
            // once the key is known to exist.
            if (!mProjectSettingsService.HasSetting(AGILE_DESKTOP))
            {
                return;
            }
            if (!mProjectSettingsService.GetSettingValue<bool>(AGILE_DESKTOP))
            {
                return;
            }

            if (mAgileDesktopController.IsAgileDesktopAvailable)
            {
                return;
            }

            // The message is queued on a task and then marshalled to the UI thread, so the Opened
            // handler does not block on it.
            mTaskRunner.Run(() =>
            {
                mUIThreadInvoker.Invoke(() =>
                {
                    mMessageService.ShowMessage($"This project requires {mAgileDesktopController.ProductName}, which is not currently installed.\n\n" + $"To run this project as designed, you must first install {mAgileDesktopController.ProductName}.");
                });
            });
        }
    }
}
