/*
 * Turns the RASL held on a computer-use session into automation files and records the result back
 * on the session's response. CreateAutomation and CreateGoalAutomation run a shared creation path
 * through the UI thread invoker, using the last or the goal response respectively. That path
 * writes the file through the RASL automation manager, adds it to the session's created files, and
 * stamps the response with the final name and identity. UpdateAutomation keeps an existing
 * automation instead: it looks the name up in the workspace index and passes the new RASL to the
 * update service. Creation failures are logged, reported to the user and rethrown.
 */
using System;
using Torrovio.Core.Shared;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System.IO;
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    [Service(typeof(IAutomationCreator))]
    public class AutomationCreator : IAutomationCreator
    {
        private readonly IUIThreadInvoker mUIThreadInvoker;
        private readonly IRaslAutomationManager mRaslAutomationManager;
        private readonly IAutopilotController mAutopilotController;
        private readonly ILogger mLogger;
        private readonly IProjectInformationService mProjectInformationService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IAutomationUpdateService mAutomationUpdateService;

        public AutomationCreator(
            IUIThreadInvoker uiThreadInvoker,
            IRaslAutomationManager raslAutomationManager,
            IAutopilotController autopilotController,
            ILogger logger,
            IProjectInformationService projectInformationService,
            IWorkspaceIndexService workspaceIndexService,
            IAutomationUpdateService automationUpdateService
            )
        {
            mUIThreadInvoker = uiThreadInvoker;
            mRaslAutomationManager = raslAutomationManager;
            mAutopilotController = autopilotController;
            mLogger = logger;
            mProjectInformationService = projectInformationService;
            mWorkspaceIndexService = workspaceIndexService;
            mAutomationUpdateService = automationUpdateService;
        }

        public ComponentIdentity CreateAutomation(IComputerUseSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            ComponentIdentity automationId = null;
            // Creation runs through the UI thread invoker. The identity is assigned inside the
            // delegate to the captured local and returned after Invoke.
            mUIThreadInvoker.Invoke(() =>
            {
                // Passes true for suppressErrorMessage, while the goal path passes false. The flag
                // is forwarded unchanged to the RASL automation manager.
                automationId = InternalCreateAutomation(session, session.LastRaslResponse, true);
            });

            return automationId;
        }

        public ComponentIdentity CreateGoalAutomation(IComputerUseSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            // The goal response is checked before anything is sent to the UI thread, so a missing
            // one fails here with an ApplicationException.
            if (session.GoalRaslResponse == null)
            {
                throw new ApplicationException("Session does not have a goal computer use response.");
            }

            ComponentIdentity automationId = null;
            mUIThreadInvoker.Invoke(() =>
            {
                automationId = InternalCreateAutomation(session, session.GoalRaslResponse, false);
            });

            return automationId;
        }

        public ComponentIdentity UpdateAutomation(IComputerUseSession session, ComponentIdentity automationId)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            if (automationId == null)
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (session.LastRaslResponse == null)
            {
                throw new ApplicationException("Session does not have a RASL response to update.");
            }

            // The workspace index is looked up by the identity's string form. If no file matches,
            // the name becomes null instead of failing.
            var fileInfo = mWorkspaceIndexService.GetFileById(automationId.ToString());
            // For example, a stored path ending in Orders.xml yields the name Orders.
            var automationName = fileInfo == null ? null : Path.GetFileNameWithoutExtension(fileInfo.Path);

            session.LastRaslResponse.AutomationName = automationName;
            session.LastRaslResponse.AutomationId = automationId;

            // No new file is created here. The existing identity is reused, only its RASL is
            // handed to the update service, and that same identity is returned.
            mAutomationUpdateService.AddAutomation(automationId, session.LastRaslResponse.Rasl);
            mLogger.LogDebug<AutomationCreator>(StudioLoggerConsts.AUTOPILOT, $"Updated existing automation in place after regeneration: {automationId}.");

            return automationId;
        }

        private ComponentIdentity InternalCreateAutomation(IComputerUseSession session, ComputerUseResponse computerUseResponse, bool suppressErrorMessage)
        {
            try
            {
                // Only automation-type component tasks get an explicit target folder, the
                // directory that contains the project path. For any other task, or when there is
                // no current task, null is passed on.
                var directory = session.CurrentComponentTask?.ComponentType == ComponentTaskType.Automation ?
                    Path.GetDirectoryName(mProjectInformationService.ProjectPath) : null;
                var fileInfo = mRaslAutomationManager.AddAutomation(computerUseResponse.AutomationName, computerUseResponse.Rasl, computerUseResponse.AutomationSummary, directory, suppressErrorMessage);
                session.CreatedAutomationFiles.Add(fileInfo);
                // The manager may store the file under a different name than the one requested.
                // The response name is therefore replaced by the stored file's name without
                // extension before the user message uses it.
                computerUseResponse.AutomationName = Path.GetFileNameWithoutExtension(fileInfo.Path);

                mAutopilotController.AddResponse("Created automation named ‘" + computerUseResponse.AutomationName + "’.");

                // The identity is built from the stored file's Id, kept on the response, and also
                // returned to the caller.
                computerUseResponse.AutomationId = new ComponentIdentity(fileInfo.Id);

                return computerUseResponse.AutomationId;
            }
            catch (Exception ex)
            {
                // Any failure is logged with the response's automation name and reported to the
                // user with a generic apology. It is then rethrown so the caller still sees the
                // error.
                mLogger.LogError<AutomationCreator>(StudioLoggerConsts.AI, ex, $"Error creating automation: {computerUseResponse.AutomationName}.");
                mAutopilotController.AddResponse("Apologies but there was an error encountered when generating the automation. Please try again.");
                throw;
            }
        }
    }
}
