/*
 * Clears every shown notification whenever the workspace index service raises Closed. Initialize
 * hooks that event and Dispose unhooks it, and the handler only forwards to ClearNotifications.
 */
using Torrovio.Core.UI.Services;
using System;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.Notifications.Services
{
    [Service(typeof(INotificationMonitor), ServiceType.Bridge, SupportedContainers.Studio | SupportedContainers.Designer)]
    public class NotificationMonitor : IStartupInitialization, INotificationMonitor
    {
        private IWorkspaceIndexService mWorkspaceIndexService;
        private readonly INotificationMessageService mNotificationMessageService;

        public NotificationMonitor(IWorkspaceIndexService workspaceIndexService, INotificationMessageService notificationMessageService)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mNotificationMessageService = notificationMessageService;
        }

        public void Initialize()
        {
            mWorkspaceIndexService.Closed += WorkspaceIndexService_Closed;
        }

        public void Dispose()
        {
            // The field is set to null after unhooking, so a repeated Dispose returns here instead
            // of unhooking twice.
            if (mWorkspaceIndexService == null)
                return;

            mWorkspaceIndexService.Closed -= WorkspaceIndexService_Closed;
            mWorkspaceIndexService = null;
        }

        internal protected void WorkspaceIndexService_Closed(object sender, EventArgs e)
        {
            mNotificationMessageService.ClearNotifications();
        }
    }
}
