/*
 * Shows the test dialogs for an automation run and turns their results into the values the caller
 * needs. The start dialog's parameters come from the test input provider, and its result is merged
 * back into the original argument arrays. The results dialog needs the automation's entry point,
 * and once it closes the debugger is stopped unless the user chose to test again.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Reflection;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared.Services;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix.Models;
using Torrovio.Scripting.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Runtime.UI.Windows;
using RaltaRix.Automation;
using RaltaRix.Design;

namespace Torrovio.Studio.Runtime.Services
{
    /// <summary>
    /// Transient, so each resolution creates a new instance with its own dialog, container and
    /// provider references.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(ITestAutomationDialogService), Torrovio.RaltaRix.ServiceType.Transient, Torrovio.RaltaRix.SupportedContainers.Design | Torrovio.RaltaRix.SupportedContainers.Studio)]
    public class TestAutomationDialogService : ITestAutomationDialogService
    {
        private readonly IDialogService mDialogService;
        private readonly IDIContainer mDiContainer;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IMessageService mMessageService;
        private readonly ILogger mLogger;
        private readonly IDIProvider mDiProvider;
        private readonly ITestInputProvider mTestInputProvider;
        #region constructor
        public TestAutomationDialogService(IDialogService dialogService, IDIContainer diContainer, IComponentDictionaryService componentDictionaryService, IMessageService messageService, ILogger logger, IDIProvider diProvider, ITestInputProvider testInputProvider)
        {
            this.mDialogService = dialogService;
            this.mDiContainer = diContainer;
            this.mComponentDictionaryService = componentDictionaryService;
            this.mMessageService = messageService;
            this.mLogger = logger;
            this.mDiProvider = diProvider;
            this.mTestInputProvider = testInputProvider;
        }
        #endregion

        /// <summary>
        /// Returns IsSuccess in every case. When the original parameters are not a pair, arguments
        /// holds only the start-applications flag.
        /// </summary>
        public bool ShowStartTestDialog(ComponentIdentity automationId, out object[] arguments)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException(nameof(automationId));

            object[] parametersArray = mTestInputProvider.GetStartTestInputs(automationId, out var originalParameters);
            TestDialogResult result = mDialogService.ShowDialog<TestWindow, TestDialogResult>(mDiContainer, parametersArray);

            if (originalParameters.Length != 2)
            {
                arguments = new object[] { result.StartApplications };
                return result.IsSuccess;
            }

            // With a pair, the first element holds the dialog-filled values and the second the
            // user arguments; an element that is not an object array becomes null.
            object[] ssaArgs = originalParameters[0] as object[];
            object[] userArgs = originalParameters[1] as object[];

            // On success the dialog values overwrite the leading user arguments: ssaArgs [a, b]
            // and userArgs [x, y, z] give [a, b, z]. On failure userArgs is passed back unchanged.
            if(result.IsSuccess)
                ssaArgs?.CopyTo(userArgs, 0);

            arguments = new object[] { result.StartApplications, userArgs };

            return result.IsSuccess;
        }

        public bool ShowTestEventDialog(ComponentIdentity automationId, out bool startApplications)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException(nameof(automationId));

            object[] parametersArray = mTestInputProvider.GetTestEventInputs(automationId);
            // The event dialog only reports success and whether to start applications; no
            // arguments are returned.
            TestDialogResult result = mDialogService.ShowDialog<StartTestEventView, TestDialogResult>(mDiContainer, parametersArray);
            startApplications = result.StartApplications;
            return result.IsSuccess;
        }

        public void ShowTestResultsDialog(AutomationResult automationResult, bool showCloseApplications, out bool closeApplications, out bool performReplay, out bool testAgain)
        {
            if (automationResult == null)
                throw new ArgumentNullException(nameof(automationResult));

            // The automator is looked up by the result's automation id and must expose an entry
            // point before the results window can be shown.
            IAutomator automator = mComponentDictionaryService.Get<IAutomator>(new ComponentIdentity(automationResult.AutomationId), true);
            MethodInfo entryPointMethodInfo = automator.GetEntryPointMethodInfo();

            if (entryPointMethodInfo == null)
            {
                // Without an entry point all three outputs are false, the error is shown and
                // logged with the automation id, and no dialog opens.
                closeApplications = false;
                performReplay = false;
                testAgain = false;
                string msg = "Cannot test an automation that does not have an Entry Point.";
                mMessageService.ShowError(msg);
                mLogger.LogError<TestAutomationDialogService>(StudioLoggerConsts.RUNTIME, msg + " Id: " + automationResult.AutomationId);
                return;
            }

            const bool hideResults = true;
            object[] parametersArray = new object[] { automator, entryPointMethodInfo, automationResult, showCloseApplications, hideResults };
            // The results window is forced topmost, and hideResults is always true for this call.
            Dictionary<string, object> viewParameters = new Dictionary<string, object>() { { "Topmost", true } };

            TestResult result = mDialogService.ShowDialog<ResultsWindow, TestResult>(mDiContainer, parametersArray, viewParameters);
            closeApplications = result.CloseApplications;
            performReplay = result.PerformReplay;
            testAgain = result.TestAgain;

            // The debugger is resolved only once the dialog has closed and is stopped unless the
            // user asked to test again.
            IDebuggerService debuggerInstance = mDiProvider.GetInstance<IDebuggerService>();
            if (!result.TestAgain) debuggerInstance.Stop();
        }
    }
}
