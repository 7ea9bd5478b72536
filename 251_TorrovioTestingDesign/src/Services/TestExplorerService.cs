using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Holds the test explorer's tree of the open workspace (project, folders, automations and their test
    /// cases, loaded by <see cref="ITestExplorerLoaderService"/> when first asked for and dropped when the
    /// workspace closes) and the changes made to it before they are saved. Deletions are stored at once.
    /// </summary>
    [Service(typeof(ITestExplorerService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class TestExplorerService : ITestExplorerService, IDisposable
    {
        private readonly object mLock = new object();
        private readonly ITestExplorerLoaderService mTestExplorerLoaderService;
        private readonly ITestCaseManager mTestCaseManager;
        private readonly ITestCaseLoader mTestCaseLoader;
        private IWorkspaceIndexService mWorkspaceIndexService;
        private TestExplorerModel mModel;

        public TestExplorerService(ITestExplorerLoaderService testExplorerLoaderService, ITestCaseManager testCaseManager, ITestCaseLoader testCaseLoader, IWorkspaceIndexService workspaceIndexService)
        {
            mTestExplorerLoaderService = testExplorerLoaderService;
            mTestCaseManager = testCaseManager;
            mTestCaseLoader = testCaseLoader;
            mWorkspaceIndexService = workspaceIndexService;
            mWorkspaceIndexService.Closed += WorkspaceIndexService_Closed;
        }

        public TestExplorerModel Model
        {
            get
            {
                lock (mLock)
                {
                    return mModel ??= mTestExplorerLoaderService.GetModel();
                }
            }
        }

        public TestExplorerItemModel GetItem(ComponentIdentity id)
        {
            if (ComponentIdentity.IsNullOrEmpty(id))
            {
                return null;
            }

            return Model.Items.Flatten(i => i.Items).FirstOrDefault(item => item.Id == id);
        }

        public TestCase GetTestCase(ComponentIdentity testCaseId)
        {
            return (GetItem(testCaseId) as TestCaseItemModel)?.TestCase;
        }

        /// <summary>
        /// The automation's set as the explorer holds it (unsaved changes included); for an automation the
        /// explorer does not show, the stored set.
        /// </summary>
        public AutomationTestCaseSet GetTestCaseSet(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            return (GetItem(automationId) as AutomationItemModel)?.TestCaseSet ?? mTestCaseManager.GetTestCaseSet(automationId);
        }

        public void DeleteTestCaseSet(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (GetItem(automationId) is AutomationItemModel automation)
            {
                automation.Items.Clear();
                automation.TestCaseSet.TestCases.Clear();
            }

            if (mTestCaseManager.GetTestCaseSet(automationId) != null)
            {
                mTestCaseLoader.DeleteTestCaseSet(automationId);
            }
        }

        public void DeleteTestCase(ComponentIdentity automationId, ComponentIdentity testCaseId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (ComponentIdentity.IsNullOrEmpty(testCaseId))
            {
                throw new ArgumentNullException(nameof(testCaseId));
            }

            if (GetItem(automationId) is AutomationItemModel automation)
            {
                var item = automation.Items.OfType<TestCaseItemModel>().FirstOrDefault(t => t.Id == testCaseId);
                if (item != null)
                {
                    automation.Items.Remove(item);
                }
                automation.TestCaseSet.TestCases.RemoveAll(t => t.TestCaseId == testCaseId);
            }

            mTestCaseManager.RemoveTestCase(automationId, testCaseId);
        }

        /// <summary>
        /// Puts the saved copy of the test case back in place of its unsaved changes. A test case never saved
        /// is left as it is.
        /// </summary>
        public void ResetTestCase(ComponentIdentity automationId, ComponentIdentity testCaseId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (ComponentIdentity.IsNullOrEmpty(testCaseId))
            {
                throw new ArgumentNullException(nameof(testCaseId));
            }

            var automation = GetItem(automationId) as AutomationItemModel;
            var item = automation?.Items.OfType<TestCaseItemModel>().FirstOrDefault(t => t.Id == testCaseId);
            var savedTestCase = item == null ? null : mTestCaseManager.GetTestCase(automationId, testCaseId);
            if (savedTestCase == null)
            {
                return;
            }

            var index = automation.TestCaseSet.TestCases.FindIndex(t => t.TestCaseId == testCaseId);
            if (index >= 0)
            {
                automation.TestCaseSet.TestCases[index] = savedTestCase;
            }
            else
            {
                automation.TestCaseSet.TestCases.Add(savedTestCase);
            }

            item.TestCase = savedTestCase;
            item.Name = savedTestCase.TestCaseName;
            item.IsModified = false;
            automation.Items.Update(item);
            item.RefreshProperties();
        }

        /// <summary>
        /// Given the environments the workspace has now, drops every other environment from the test cases of
        /// the loaded tree; a test case that loses one is marked modified.
        /// </summary>
        public void RemoveEnvironments(IEnumerable<ComponentIdentity> environmentIds)
        {
            if (environmentIds == null)
            {
                throw new ArgumentNullException(nameof(environmentIds));
            }

            TestExplorerModel model;
            lock (mLock)
            {
                model = mModel;
            }
            if (model == null)
            {
                return;
            }

            var remaining = environmentIds.ToList();
            foreach (var item in model.Items.Flatten(i => i.Items).OfType<TestCaseItemModel>())
            {
                if (item.TestCase != null && item.TestCase.SupportedEnvironments.RemoveAll(id => !remaining.Contains(id)) > 0)
                {
                    item.IsModified = true;
                    item.UpdateState();
                }
            }
        }

        /// <summary>
        /// Moves the dragged test case to the target's place among its automation's test cases and numbers
        /// them all again in that order; those whose number changes are marked modified.
        /// </summary>
        public void ReorderTestCases(TestCaseItemModel draggedItem, TestCaseItemModel targetItem)
        {
            if (draggedItem == null)
            {
                throw new ArgumentNullException(nameof(draggedItem));
            }

            if (targetItem == null)
            {
                throw new ArgumentNullException(nameof(targetItem));
            }

            if (draggedItem == targetItem || !(draggedItem.Parent is AutomationItemModel automation) || targetItem.Parent != automation)
            {
                return;
            }

            var ordered = automation.Items.OfType<TestCaseItemModel>().ToList();
            var targetIndex = ordered.IndexOf(targetItem);
            ordered.Remove(draggedItem);
            ordered.Insert(targetIndex, draggedItem);

            for (var i = 0; i < ordered.Count; i++)
            {
                var item = ordered[i];
                if (item.SortOrder != i + 1)
                {
                    item.SortOrder = i + 1;
                    item.IsModified = true;
                }

                var current = automation.Items.IndexOf(item);
                if (current != i)
                {
                    automation.Items.Move(current, i);
                }
            }

            var testCases = ordered.Select(i => i.TestCase).ToList();
            testCases.AddRange(automation.TestCaseSet.TestCases.Where(t => !testCases.Contains(t)));
            automation.TestCaseSet.TestCases.Clear();
            automation.TestCaseSet.TestCases.AddRange(testCases);
            draggedItem.UpdateState();
        }

        /// <summary>
        /// Adds a new (unsaved, so modified) test case to the automation. Where the automation's test cases
        /// are numbered, a test case without a number comes last.
        /// </summary>
        public void AddTestCaseItem(AutomationItemModel parent, TestCase testCase, bool isAIGenerated = false)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            if (testCase == null)
            {
                throw new ArgumentNullException(nameof(testCase));
            }

            var testCases = parent.TestCaseSet.TestCases;
            if (testCase.SortOrder == 0 && testCases.Any(t => t.SortOrder != 0))
            {
                testCase.SortOrder = testCases.Max(t => t.SortOrder) + 1;
            }

            if (!testCases.Contains(testCase))
            {
                testCases.Add(testCase);
            }

            var item = new TestCaseItemModel
            {
                TestCase = testCase,
                Name = testCase.TestCaseName,
                ItemType = TestExplorerItemType.TestCase,
                Id = testCase.TestCaseId,
                Parent = parent,
                IsAIGenerated = isAIGenerated,
                IsModified = true
            };
            parent.Items.Add(item);
            item.UpdateState();
        }

        public void Dispose()
        {
            if (mWorkspaceIndexService != null)
            {
                mWorkspaceIndexService.Closed -= WorkspaceIndexService_Closed;
                mWorkspaceIndexService = null;
            }
        }

        private void WorkspaceIndexService_Closed(object sender, EventArgs e)
        {
            lock (mLock)
            {
                mModel = null;
            }
        }
    }
}
