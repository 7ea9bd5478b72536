/*
 * Opens a design-type project item named by the user. Execute takes DesignerName from the
 * capability input or asks for it. It then passes that name, with every workspace file of type
 * Design, to the fuzzy-match workflow, which calls OpenDesigner with the chosen id and display
 * name. OpenDesigner only reports when the designer is already open; otherwise it opens the
 * designer on the UI thread and reports success.
 */
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Autopilot.Design.Capabilities.OpenClose.OpenCloseProjectItem
{
	[Service(typeof(IOpenProjectItemCapability), ServiceType.Capability)]
	public class OpenProjectItemCapability : BaseProjectItemCapability, IOpenProjectItemCapability
	{
		private readonly IUIThreadInvoker mUIThreadInvoker;
		private readonly IWorkspaceIndexService mWorkspaceIndexService;

		public OpenProjectItemCapability(IDIProvider diProvider, IUIThreadInvoker uIThreadInvoker, IWorkspaceIndexService workspaceIndexService)
			: base(diProvider)
		{
			mUIThreadInvoker = uIThreadInvoker;
			mWorkspaceIndexService = workspaceIndexService;
		}

		[CapabilityInput]
		public string DesignerName { get; set; }

		public string PresentTenseVerb => "open";
		public string PresentProgressiveVerb => "opening";
		public string PastTenseVerb => "opened";

		public override void Execute()
		{
			if (string.IsNullOrEmpty(DesignerName))
			{
				string userQuestion = $"What project item would you like to {PresentTenseVerb}?";
				DesignerName = AutopilotController.GetUserInput(userQuestion);
			}

			// A cancelled prompt stops here, so the workflow never runs with a missing name.
			if (IsCanceled)
			{
				return;
			}

			// Unlike closing, the candidates are all design files in the workspace, open or not,
			// so an already-open item reaches OpenDesigner and gets the "already open" reply.
			IEnumerable<FileInformation> files = mWorkspaceIndexService.GetAllFiles().Where(f => f.Type == DesignerType.Design);
			ExecuteWorkflow<IFuzzyMatchProjectItemWorkflow>(DesignerName, files, new System.Action<string, string>(OpenDesigner));
		}

		private void OpenDesigner(string id, string compName)
		{
			if (DesignerIndexService.IsDesignerOpen(id))
			{
				AutopilotController.AddResponse($"The project item '{compName}' is already {PresentTenseVerb}.");
				return;
			}

			// Opening a designer touches the UI, so the call is marshalled to the UI thread.
			mUIThreadInvoker.Invoke(() => DesignerIndexService.OpenDesigner(id, true));
			AutopilotController.AddResponse($"{PastTenseVerb.ToCapitalize()} project item '{compName}'.");
		}
	}
}
