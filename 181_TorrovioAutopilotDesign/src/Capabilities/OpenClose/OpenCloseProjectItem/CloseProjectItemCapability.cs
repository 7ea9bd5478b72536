/*
 * Closes one open designer, named by the caller or the user or taken from the active designer.
 * Execute resolves DesignerName from the capability input, then the active designer's
 * scope-qualified name, then a typed answer. It passes that name with the list of open designers
 * to the fuzzy-match workflow, which calls CloseDesigner with the matched id and name.
 * CloseDesigner stops a running adapter's interrogation session if needed, offers to save when
 * dirty, and closes the designer on the UI thread without saving. The three verb properties build
 * the user-facing messages.
 */
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Autopilot.Design.Capabilities.OpenClose.OpenCloseProjectItem
{
	[Service(typeof(ICloseProjectItemCapability), ServiceType.Capability)]
	public class CloseProjectItemCapability : BaseProjectItemCapability, ICloseProjectItemCapability
	{
		private const string CLOSE_OPERATION_CANCELLED_MESSAGE = "Close operation cancelled.";
		private readonly IGlobalInterrogationController mInterrogationController;
		private readonly IUIThreadInvoker mUIThreadInvoker;

		public CloseProjectItemCapability(IDIProvider diProvider, IGlobalInterrogationController interrogationController, IUIThreadInvoker uIThreadInvoker)
			: base(diProvider)
		{
			mInterrogationController = interrogationController;
			mUIThreadInvoker = uIThreadInvoker;
		}

		[CapabilityInput]
		public string DesignerName { get; set; }

		public string PresentTenseVerb => "close";
		public string PresentProgressiveVerb => "closing";
		public string PastTenseVerb => "closed";

		public override void Execute()
		{
			if (string.IsNullOrEmpty(DesignerName))
			{
				DesignerName = GetOpenDesigner();
			}

			// Checked after GetOpenDesigner because the typed-input prompt may have been
			// cancelled; the workflow is not run then.
			if (IsCanceled)
			{
				return;
			}

			var openDesigners = DesignerIndexService.GetOpenDesigners();
			// Only designers that are open now are offered to the matcher, and CloseDesigner still
			// checks IsDesignerOpen before acting.
			ExecuteWorkflow<IFuzzyMatchProjectItemWorkflow>(DesignerName, openDesigners, new System.Action<string, string>(CloseDesigner));
		}

		private string GetOpenDesigner()
		{
			var activeDesigner = DesignerIndexService.GetActiveDesigner();

			// An active designer is used without asking the user.
			if (activeDesigner != null)
			{
				return StudioScopedAutomationHelper.GetScopeQualifiedName(activeDesigner.Id);
			}

			string userQuestion = $"What project item would you like to {PresentTenseVerb}?";
			return AutopilotController.GetUserInput(userQuestion);
		}

		private void CloseDesigner(string id, string compName)
		{
			if (!DesignerIndexService.IsDesignerOpen(id))
			{
				AutopilotController.AddResponse($"The project item '{compName}' is already {PastTenseVerb}.");
				return;
			}

			var componentId = new ComponentIdentity(id);
			// Non-adapter components skip the interrogation step and go straight to saving.
			if (!ComponentInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Adapter))
			{
				if (SaveIfDirty(compName, id))
				{
					mUIThreadInvoker.Invoke(() => DesignerIndexService.CloseDesignerWithoutSaving(id));
					AutopilotController.AddResponse($"{PastTenseVerb.ToCapitalize()} project item '{compName}'.");
				}

				return;
			}

			// The cancel message is added here for a declined stop; SaveIfDirty adds its own
			// message when the save prompt is cancelled.
			if (!StopAdapter(componentId, compName, id))
			{
				AutopilotController.AddResponse(CLOSE_OPERATION_CANCELLED_MESSAGE);
				return;
			}

			if (SaveIfDirty(compName, id))
			{
				mUIThreadInvoker.Invoke(() => DesignerIndexService.CloseDesignerWithoutSaving(id));
				AutopilotController.AddResponse($"{PastTenseVerb.ToCapitalize()} project item '{compName}'.");
			}
		}

		private bool StopAdapter(ComponentIdentity adapterId, string compName, string id)
		{
			var adapter = ComponentInfoService.GetDesignComponent(adapterId);
			if (!adapter.IsRunning)
			{
				return true;
			}

			// Below High verbosity the session is stopped without confirmation.
			if (!VerbosityAtLeast(ConfirmationVerbosity.High))
			{
				mInterrogationController.StopInterrogation(new ComponentIdentity(id));
				return true;
			}

			int choice = AutopilotController.GetUserChoice($"Interrogation session of '{compName}' will be stopped before {PresentProgressiveVerb}. Do you want to continue?", new[] { "Yes", "Cancel" });

			// A negative choice or cancellation returns false; "Cancel" at index 1 also returns
			// false below.
			if (IsCanceled || choice < 0)
			{
				return false;
			}

			if (choice == 0)
			{
				mInterrogationController.StopInterrogation(new ComponentIdentity(id));
				return true;
			}
			else
			{
				return false;
			}
		}

		private bool SaveIfDirty(string compName, string id)
		{
			if (!DesignerIndexService.IsDesignerDirty(id))
			{
				return true;
			}

			// At Medium or above, "Yes" saves, "No" closes unsaved, and a negative choice aborts
			// with the cancel message. Below Medium, changes are always saved.
			if (VerbosityAtLeast(ConfirmationVerbosity.Medium))
			{
				int choice = AutopilotController.GetUserChoice($"Do you want to save '{compName}' before {PresentProgressiveVerb}?", new[] { "Yes", "No" });
				if (IsCanceled || choice < 0)
				{
					AutopilotController.AddResponse(CLOSE_OPERATION_CANCELLED_MESSAGE);
					return false;
				}
				if (choice == 0)
				{
					DesignerIndexService.SaveDesigner(id);
				}
			}
			else
			{
				DesignerIndexService.SaveDesigner(id);
			}

			return true;
		}
	}
}
