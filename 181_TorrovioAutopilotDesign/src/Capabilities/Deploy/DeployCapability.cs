/*
 * Runs the deployment flow from the autopilot chat. It posts a placeholder response, restores the
 * main window, runs the deployment service on the UI thread, and then replaces the placeholder
 * with a message chosen from the returned status. AutopilotController comes from the base class,
 * and the three injected services are only called here.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Autopilot.Design.Capabilities.Deploy;

#pragma warning disable IDE0005 // Using directive is unnecessary.
using Torrovio.Core.Shared;
#pragma warning restore IDE0005 // Using directive is unnecessary.

/// <inheritdoc />
[Service(typeof(IDeployCapability), ServiceType.Capability, ExecuteFor = SupportedContainers.All)]
public class DeployCapability : BaseCapability, IDeployCapability
{
   private readonly IDeploymentService mDeploymentService;
   private readonly IUIThreadInvoker mUIThreadInvoker;
   private readonly IMainWindowService mMainWindowService;

   /// <inheritdoc />
   public DeployCapability(
       IDIProvider diProvider,
       IDeploymentService deploymentService,
       IUIThreadInvoker uiThreadInvoker,
       IMainWindowService mainWindowService)
       : base(diProvider)
   {
      mDeploymentService = deploymentService;
      mUIThreadInvoker = uiThreadInvoker;
      mMainWindowService = mainWindowService;
   }

   /// <inheritdoc />
   public override void Execute()
   {
      // Assigned inside the UI-thread delegate. The switch below reads it once Invoke returns, so
      // it relies on the delegate having finished by then.
      DeploymentResult result = null;
      // The handle is kept so the placeholder can be removed after Deploy returns, whatever the
      // outcome.
      var responseToRemove = AutopilotController.ShowResponse("Launched Project deployment dialog.");

      // If Studio is minimized then deploy dialog is opened behind Studio window. So restoring Studio window to make sure that Deploy dialog visible to user.
      mMainWindowService.RestoreMinimized();

      mUIThreadInvoker.Invoke(() =>
      {
         result = mDeploymentService.Deploy();
      });
      AutopilotController.RemoveResponse(responseToRemove);
      // Only these three statuses produce a final message; any other status leaves the chat
      // without one.
      switch (result.Status)
      {
         case DeploymentStatus.OperationCancelled:
            AutopilotController.ShowResponse("Project deployment canceled.");
            break;
         case DeploymentStatus.DeploymentSuccessful:
            AutopilotController.ShowResponse("Project deployed.");
            break;
         case DeploymentStatus.DeploymentFailed:
            // When FailedStage is present it goes into the text: stage "Build" with error
            // "timeout" gives "Project deployment failed during Build: timeout".
            var failureMessage = string.IsNullOrEmpty(result.FailedStage)
               ? "Project deployment failed: " + result.ErrorMessage
               : "Project deployment failed during " + result.FailedStage + ": " + result.ErrorMessage;
            AutopilotController.ShowResponse(failureMessage);
            break;
      }
   }
}
