/*
 * Defers startup work until the application startup service signals that it has initialized.
 * Initialize attaches a handler to that signal, and the handler reads the current studio options.
 * Without the Initialize call the handler never runs. The constructor only stores its
 * dependencies.
 */
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;
using Torrovio.Studio.Workspace.Templates;
using System;

namespace Torrovio.Studio.Services
{
	[Registration(RegistrationType.Singleton)]
	public class StartupOptionsService : IStartupOptionsService
	{
		private readonly IApplicationStartupService mApplicationStartupService;
		private readonly IStudioOptionsService mStudioOptionsService;
		private readonly ITemplateService mTemplateService;
		private readonly ISelectionDialogService mSelectionDialogService;
		private readonly IWorkspacePathService mWorkspacePathService;
		private readonly IWorkspaceCreator mWorkspaceCreator;
		private readonly IWorkspaceService mWorkspaceService;
		private readonly IMessageService mMessageService;
		private readonly ILogger mLogger;

		public StartupOptionsService (IApplicationStartupService applicationStartupService, 
			IStudioOptionsService studioOptionsService, 
			ITemplateService templateService, 
			ISelectionDialogService selectionDialogService, 
			IWorkspacePathService workspacePathService, 
			IWorkspaceCreator workspaceCreator,
			IWorkspaceService workspaceService,
			IMessageService messageService,
			ILogger logger)
		{
			mApplicationStartupService = applicationStartupService;
			mStudioOptionsService = studioOptionsService;
			mTemplateService = templateService;
			mSelectionDialogService = selectionDialogService;
			mWorkspacePathService = workspacePathService;
			mWorkspaceCreator = workspaceCreator;
			mWorkspaceService = workspaceService;
			mMessageService = messageService;
			mLogger = logger;
		}

		public void Initialize ()
		{
			// Calling Initialize more than once attaches the handler again, so it then runs once
			// per attachment each time the event fires.
			mApplicationStartupService.Initialized += ApplicationStartupService_Initialized;
		}

		private void ApplicationStartupService_Initialized (object sender, EventArgs e)
		{
			var options = mStudioOptionsService.GetOptions();
		}

	}
}
