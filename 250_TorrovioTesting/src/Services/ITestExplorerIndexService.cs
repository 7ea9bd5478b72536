using System;
using RaltaRix.Design;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Shares what happens to test explorer items across the app: every view of a test case or an
    /// automation hears of the saves, additions, results and selections the others notify.
    /// </summary>
    public interface ITestExplorerIndexService
    {
        event EventHandler<TestExplorerItemsChangedEventArgs> TestExplorerItemsChanged;
        event EventHandler<TestCaseEventArgs> TestCaseAdded;
        event EventHandler<TestCaseEventArgs> TestCaseRemoved;
        event EventHandler<TestCaseEventArgs> TestCaseSaved;
        event EventHandler<TestCaseRunEventArgs> TestCaseResultAdded;
        event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;
        event EventHandler<ItemSelectionChangedEventArgs> TestCaseResultsViewActivated;

        void NotifyTestExplorerItemsChanged(NotifyItemsChangedAction action);
        void NotifyTestCaseAdded(ComponentIdentity automationId, TestCase testCase);
        void NotifyTestCaseSaved(ComponentIdentity automationId, TestCase testCase);
        void NotifyTestCaseResultAdded(TestCaseRun testCaseRun);
        void NotifySelectionChanged(ComponentIdentity id);
        void NotifyTestCaseResultsViewActivated(ComponentIdentity id);
    }
}
