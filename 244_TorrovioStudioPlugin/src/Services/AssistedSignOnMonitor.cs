/*
 * Subscribes to the workspace index's Closed event when Initialize runs. On each close, it calls
 * DeleteAsoFile on the assisted sign-on service, but only when that service's CredentialFileExists
 * is false.
 */
using RaltaRix.ApplicationFramework.AssistedSignOn;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using System;

namespace Torrovio.Studio.Plugin.Services
{
	[Service(typeof(IAssistedSignOnMonitor), ServiceType.Singleton, SupportedContainers.Studio)]	
	public class AssistedSignOnMonitor: IAssistedSignOnMonitor, IStartupInitialization
	{
		#region member variables

		private readonly IWorkspaceIndexService mWorkspaceIndexService;

		private readonly IAssistedSignOnService mAssistedSignOnService;
		
		#endregion

		#region Initialization
		
		public AssistedSignOnMonitor( IWorkspaceIndexService workspaceIndexService,
									IAssistedSignOnService assistedSignOnService)
		{
			mWorkspaceIndexService = workspaceIndexService;
			mAssistedSignOnService = assistedSignOnService;
		}

		/// <summary>
		/// Initializes this service.
		/// </summary>
		public void Initialize()
		{
			// The constructor only stores the two services, so closes are ignored until Initialize
			// runs. The class has no Dispose, and nothing here removes this handler.
			mWorkspaceIndexService.Closed += WorkspaceIndexService_Closed;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Callback for the ClosedEvent of the index.
		/// </summary>
		/// <param name="sender">sender of the event</param>
		/// <param name="e">event specifications</param>
		protected internal void WorkspaceIndexService_Closed(object sender, EventArgs e)
		{
			if (!mAssistedSignOnService.CredentialFileExists)
			{
				mAssistedSignOnService.DeleteAsoFile();
			}
		}

		#endregion
	}
}
