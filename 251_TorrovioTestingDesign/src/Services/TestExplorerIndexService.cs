using System;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// The one index of the app: raises to every listener what a test explorer view notifies.
    /// </summary>
    [Service(typeof(ITestExplorerIndexService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class TestExplorerIndexService : ITestExplorerIndexService
    {
        public event EventHandler<TestExplorerItemsChangedEventArgs> TestExplorerItemsChanged;
        public event EventHandler<TestCaseEventArgs> TestCaseAdded;
        public event EventHandler<TestCaseEventArgs> TestCaseRemoved;
        public event EventHandler<TestCaseEventArgs> TestCaseSaved;
        public event EventHandler<TestCaseRunEventArgs> TestCaseResultAdded;
        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<ItemSelectionChangedEventArgs> TestCaseResultsViewActivated;

        public void NotifyTestExplorerItemsChanged(NotifyItemsChangedAction action)
        {
            TestExplorerItemsChanged?.Invoke(this, new TestExplorerItemsChangedEventArgs(action));
        }

        public void NotifyTestCaseAdded(ComponentIdentity automationId, TestCase testCase)
        {
            TestCaseAdded?.Invoke(this, new TestCaseEventArgs(automationId, testCase));
        }

        public void NotifyTestCaseSaved(ComponentIdentity automationId, TestCase testCase)
        {
            TestCaseSaved?.Invoke(this, new TestCaseEventArgs(automationId, testCase));
        }

        public void NotifyTestCaseResultAdded(TestCaseRun testCaseRun)
        {
            TestCaseResultAdded?.Invoke(this, new TestCaseRunEventArgs(testCaseRun));
        }

        public void NotifySelectionChanged(ComponentIdentity id)
        {
            SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs(id));
        }

        public void NotifyTestCaseResultsViewActivated(ComponentIdentity id)
        {
            TestCaseResultsViewActivated?.Invoke(this, new ItemSelectionChangedEventArgs(id));
        }
    }
}
