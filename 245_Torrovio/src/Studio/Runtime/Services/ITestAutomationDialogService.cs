/*
 * Shows the dialogs of an automation test run: the start dialog yields arguments, the event dialog
 * yields whether to start applications, and the results dialog returns close, replay and retest
 * choices through out parameters.
 */
using RaltaRix.Design;
using Torrovio.RaltaRix.Models;

namespace Torrovio.Studio.Runtime.Services
{
    public interface ITestAutomationDialogService
    {
        bool ShowStartTestDialog(ComponentIdentity automationId, out object[] arguments);

        bool ShowTestEventDialog(ComponentIdentity automationId, out bool startApplications);

        void ShowTestResultsDialog(AutomationResult automationResult, bool showCloseApplications, out bool closeApplications, out bool performReplay, out bool testAgain);
    }
}
