/*
 * Routes an open request either to the project-item capability or to the log capability. Below
 * Medium verbosity it always opens a project item without asking. At Medium or above it asks the
 * user to choose, unless no workspace is open, in which case it goes straight to logs. The option
 * strings serve both as the choice list and as the switch keys in ExecuteCapability.
 */
using Torrovio.Autopilot.Design.Capabilities.OpenClose.OpenCloseProjectItem;
using Torrovio.Autopilot.Design.Capabilities.OpenClose.OpenLogs;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.OpenClose
{
	[Service(typeof(IOpenCapability), ServiceType.Capability)]
	public class OpenCapability : BaseCapability, IOpenCapability
	{
		private readonly IWorkspaceIndexService mWorkspaceIndexService;

		/// <summary>
		/// Order matters: index 1 is used directly as Logs when no workspace is open, and
		/// selectedOption indexes this array.
		/// </summary>
		private readonly string[] mCapabilities;
		private const string PROJECT_ITEM_CAPABILITY = "Project item";
		private const string LOGS_CAPABILITY = "Logs";

		public OpenCapability(IDIProvider diProvider, IWorkspaceIndexService workspaceIndexService)
			: base(diProvider)
		{
			mWorkspaceIndexService = workspaceIndexService;
			mCapabilities = new[] { PROJECT_ITEM_CAPABILITY, LOGS_CAPABILITY };
		}

		public override void Execute()
		{
			// At Normal verbosity or above show all choices, otherwise only Project Item
			if (VerbosityAtLeast(ConfirmationVerbosity.Medium))
			{
				if (!mWorkspaceIndexService.IsOpen())
				{
					ExecuteCapability(mCapabilities[1]);
					return;
				}

				int selectedOption = AutopilotController.GetUserChoice("What would you like to open?",
					mCapabilities);

				// Cancelled
				if (selectedOption < 0 || IsCanceled)
				{
					return;
				}

				// The chosen index maps back to its label, and the label maps to a capability in
				// the switch below.
				ExecuteCapability(mCapabilities[selectedOption]);
			}
			else
			{
				ExecuteCapability<IOpenProjectItemCapability>();
			}
		}

		/// <summary>
		/// Labels other than the two constants do nothing.
		/// </summary>
		private void ExecuteCapability(string capabilityType)
		{
			switch (capabilityType)
			{
				case PROJECT_ITEM_CAPABILITY:
					ExecuteCapability<IOpenProjectItemCapability>();
					return;

				case LOGS_CAPABILITY:
					ExecuteCapability<IOpenLogsCapability>();
					return;
			}
		}
	}
}
