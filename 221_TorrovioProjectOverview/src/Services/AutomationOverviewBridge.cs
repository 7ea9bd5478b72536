using RaltaRix.Design;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Services;
using Torrovio.ProjectOverview.Models;
using Torrovio.ProjectOverview.UI.Windows;
using Torrovio.RaltaRix;

namespace Torrovio.ProjectOverview.Services
{
	/// <summary>
	/// Opens the overview of an automation for the automation designers (through their automation UI bridge) and the
	/// event explorer: an <see cref="AutomationOverviewWindow"/>, which the dialog service gives the window arguments.
	/// </summary>
	[Service(typeof(IAutomationOverviewBridge), ServiceType.Singleton, SupportedContainers.Studio)]
	public class AutomationOverviewBridge : IAutomationOverviewBridge
	{
		private readonly IDialogService mDialogService;

		public AutomationOverviewBridge(IDialogService dialogService)
		{
			mDialogService = dialogService;
		}

		public void OpenAutomationOverview(ComponentIdentity automationId, bool closeOnDesignerClosed)
		{
			mDialogService.ShowWindow<AutomationOverviewWindow>(new AutomationOverviewWindowArgs(automationId, closeOnDesignerClosed));
		}
	}
}
