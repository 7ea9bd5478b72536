/*
 * Closes a set of open designers chosen by a subclass, one by one, with confirmation prompts that
 * depend on the confirmation verbosity. Execute takes the list from GetFilesToClose and skips
 * entries that are not design components. For a running adapter, StopAdapter first stops its
 * interrogation session. SaveIfDirty then decides whether the designer is saved, and the designer
 * is closed without saving on the UI thread only when both steps return true. Services are
 * resolved from the DI provider on first access and cached in the fields. Once the list is
 * non-empty, the indicator is always cleared and CloseAllResponse always reported, even if files
 * were skipped or a step threw.
 */
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using RaltaRix.Design;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Autopilot.Design.Capabilities.OpenClose.CloseAll
{
    public abstract class BaseCloseAllCapability : BaseCapability
    {
        private IUIThreadInvoker mUIThreadInvoker;
        private IDesignerIndexService mDesignerIndexService;
        private IWorkspaceIndexService mWorkspaceIndexService;
        private IGlobalInterrogationController mInterrogationController;
        private IComponentInfoService mComponentInfoService;

        /// <summary>
        /// Added once after the loop whether or not every file actually closed, so it reports the
        /// whole run rather than each file's outcome.
        /// </summary>
        public abstract string CloseAllResponse { get; }

        protected BaseCloseAllCapability(IDIProvider diProvider)
            : base(diProvider)
        {
        }

        protected IUIThreadInvoker UIThreadInvoker => mUIThreadInvoker ?? (mUIThreadInvoker = DIProvider.GetInstance<IUIThreadInvoker>());
        protected IDesignerIndexService DesignerIndexService => mDesignerIndexService ?? (mDesignerIndexService = DIProvider.GetInstance<IDesignerIndexService>());
        protected IWorkspaceIndexService WorkspaceIndexService => mWorkspaceIndexService ?? (mWorkspaceIndexService = DIProvider.GetInstance<IWorkspaceIndexService>());
        protected IGlobalInterrogationController InterrogationController => mInterrogationController ?? (mInterrogationController = DIProvider.GetInstance<IGlobalInterrogationController>());
        protected IComponentInfoService ComponentInfoService => mComponentInfoService ?? (mComponentInfoService = DIProvider.GetInstance<IComponentInfoService>());

        public override void Execute()
        {
            // Materialised once so the empty check and the loop see the same items and the
            // enumerable is not enumerated twice.
            List<FileInformation> files = GetFilesToClose().ToList();

            // Returning here, before ShowIndicator, means there is no indicator to clear on the
            // empty path.
            if (files.Count == 0)
            {
                AutopilotController.AddResponse("No files to close.");
                return;
            }

            AutopilotController.ShowIndicator("Closing requested files");

            try
            {
                foreach (FileInformation file in files)
                {
                    var id = new ComponentIdentity(file.Id);
                    if (ComponentInfoService.IsDesignComponent(id))
                    {
                        var adapter = ComponentInfoService.GetDesignComponent(id);
                        string compName = ComponentInfoService.GetName(adapter);
                        // Only a running adapter needs its session stopped; a stopped adapter or
                        // any other component kind goes straight to the save check.
                        if (ComponentInfoService.IsDesignComponentKind(adapter, DesignComponentKind.Adapter) && adapter.IsRunning)
                        {
                            // Short-circuit order matters: if stopping is declined, the save
                            // prompt is never shown and the designer stays open. Closing "without
                            // saving" is correct because SaveIfDirty has already saved when that
                            // was wanted.
                            if (StopAdapter(adapter, compName, file.Id) && SaveIfDirty(compName, file.Id))
                            {
                                // Closing a designer touches the UI, so the call is marshalled to
                                // the UI thread.
                                UIThreadInvoker.Invoke(() => DesignerIndexService.CloseDesignerWithoutSaving(file.Id));
                            }
                        }
                        else
                        {
                            if (SaveIfDirty(compName, file.Id))
                            {
                                UIThreadInvoker.Invoke(() => DesignerIndexService.CloseDesignerWithoutSaving(file.Id));
                            }
                        }
                    }
                }
            }
            finally
            {
                AutopilotController.ClearIndicator();
                AutopilotController.AddResponse(CloseAllResponse);
            }
        }

        public abstract IEnumerable<FileInformation> GetFilesToClose();

        private bool StopAdapter(IDesignComponent adapter, string compName, string id)
        {
            // At High verbosity the user must confirm stopping the session; below that it is
            // stopped without asking. A false result keeps the designer open.
            if (adapter.IsRunning && VerbosityAtLeast(ConfirmationVerbosity.High))
            {
                int choice = AutopilotController.GetUserChoice("Interrogation session of '" + compName + "' will be stopped before closing. Do you want to continue?", new[] { "Yes", "Cancel" });

                if (IsCanceled)
                {
                    return false;
                }

                // A negative choice and "Cancel" (index 1) both leave the session running and
                // return false; only "Yes" (index 0) stops it.
                if (choice < 0)
                {
                    return false;
                }
                else if (choice == 0)
                {
                    InterrogationController.StopInterrogation(new ComponentIdentity(id));
                }
                else
                {
                    return false;
                }
            }
            else if (adapter.IsRunning)
            {
                InterrogationController.StopInterrogation(new ComponentIdentity(id));
            }

            return true;
        }

        private bool SaveIfDirty(string compName, string id)
        {
            // A clean designer needs no prompt and counts as success.
            if (DesignerIndexService.IsDesignerDirty(id))
            {
                // At Medium or above, "Yes" (0) saves, "No" (1) closes without saving, and a
                // negative choice or cancellation returns false so the file stays open. Below
                // Medium, changes are saved silently.
                if (VerbosityAtLeast(ConfirmationVerbosity.Medium))
                {
                    int choice = AutopilotController.GetUserChoice("Do you want to save '" + compName + "' before closing?", new[] { "Yes", "No" });

                    if (IsCanceled)
                    {
                        return false;
                    }

                    if (choice < 0)
                    {
                        return false;
                    }
                    else if (choice == 0)
                    {
                        DesignerIndexService.SaveDesigner(id);
                    }
                }
                else
                {
                    DesignerIndexService.SaveDesigner(id);
                }
            }

            return true;
        }
    }
}
