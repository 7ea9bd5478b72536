/*
 * Builds the tree shown in the test explorer: a project root, folder nodes that mirror
 * directories, automation nodes for testable workspace files, and test case nodes below each
 * automation. GetModel must run first, because it replaces the shared model that the parent
 * lookups search. Each qualifying file is hung under its directory node; missing folders are
 * created recursively up to an existing node. Test cases come from the loader, or from an empty
 * set built in memory that is not saved.
 */
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Testing.Design.Models;
using Torrovio.Testing.Models;
using System;
using System.Linq;

namespace Torrovio.Testing.Design.Services
{
    [Service(typeof(ITestExplorerLoaderService), ServiceType.External, SupportedContainers.VSCode | SupportedContainers.Studio)]
    internal class TestExplorerLoaderService : ITestExplorerLoaderService
    {
        private readonly ITestCaseLoader mTestCaseLoader;
        private readonly IProjectInformationService mProjectInformationService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IFileService mFileService;
        private readonly ITestAutomationInformationService mTestAutomationInformationService;
        private readonly IUnitTestsCapabilitiesService mUnitTestsCapabilitiesService;
        /// <summary>
        /// Tree being built; replaced on every GetModel call, and while it is null GetItemByPath
        /// finds nothing.
        /// </summary>
        private TestExplorerModel mModel;

        public TestExplorerLoaderService(ITestCaseLoader testCaseLoader, IProjectInformationService projectInformationService,
            IWorkspaceIndexService workspaceIndexService, IFileService fileService, IUnitTestsCapabilitiesService unitTestsCapabilitiesService, ITestAutomationInformationService testAutomationInformationService)
        {
            mTestCaseLoader = testCaseLoader;
            mProjectInformationService = projectInformationService;
            mWorkspaceIndexService = workspaceIndexService;
            mFileService = fileService;
            mUnitTestsCapabilitiesService = unitTestsCapabilitiesService;
            mTestAutomationInformationService = testAutomationInformationService;
        }

        public TestExplorerModel GetModel()
        {
            var projectModel = new ProjectItemModel
            {
                Name = mProjectInformationService.ProjectName,
                Path = mFileService.GetDirectoryName(mProjectInformationService.ProjectPath)
            };
            // The project item's Path is the project directory, which is where the recursive
            // parent search stops.
            mModel = new TestExplorerModel();
            mModel.Items.Add(projectModel);
            LoadAutomations();
            return mModel;
        }

        protected internal void LoadTestCases(AutomationItemModel automationItemModel)
        {
            if (automationItemModel == null) throw new ArgumentNullException(nameof(automationItemModel));
            var testCaseSet = mTestCaseLoader.GetTestCaseSet(automationItemModel.Id);
            if (testCaseSet == null)
            {
                testCaseSet = new AutomationTestCaseSet();
                testCaseSet.AutomationId = automationItemModel.Id;
                // The fallback set takes the automation's entry-point signature so it can later be
                // saved with a valid signature.
                testCaseSet.Signature = new MethodPrototypeSlim(mTestAutomationInformationService.GetEntryPoint(automationItemModel.Id));
                // Not saving test cases eagerly.
            }
            automationItemModel.TestCaseSet = testCaseSet;
            // Each case becomes a child node that links back to its automation; an empty set adds
            // no children.
            foreach (var testCase in testCaseSet.TestCases)
            {
                var testCaseModel = new TestCaseItemModel
                {
                    TestCase = testCase,
                    Name = testCase.TestCaseName,
                    ItemType = TestExplorerItemType.TestCase,
                    Id = testCase.TestCaseId,
                    Parent = automationItemModel
                };
                
                automationItemModel.Items.Add(testCaseModel);
            }
        }

        private void LoadAutomations()
        {
            var allFiles = mWorkspaceIndexService.GetAllFiles();
            allFiles.ForEach(file =>
            {
                // Files are skipped unless unit tests are supported for them and the automation is
                // testable; only files passing both checks become nodes.
                if (!mUnitTestsCapabilitiesService.SupportsUnitTests(file)) return;
                
                if (!mUnitTestsCapabilitiesService.IsAutomationTestable(file)) return;
                // Resolves or creates the folder chain before the automation node is attached to
                // it.
                var parentModel = GetParent(file.Path);
                var automationModel = new AutomationItemModel
                {
                    Name = mFileService.GetFileNameWithoutExtension(file.Path),
                    Path = file.Path,
                    Id = new ComponentIdentity(file.Id),
                    Parent = parentModel
                };
                parentModel.Items.Add(automationModel);
                LoadTestCases(automationModel);
            }, false);
        }

        /// <summary>
        /// Returns the node for the directory containing path, creating folder nodes as needed.
        /// Example with project /p and file /p/a/b/x: /p/a/b is missing, so its parent is resolved
        /// first; /p/a is also missing, and its parent /p is the project. Folder a is added under
        /// the project, then folder b under a.
        /// </summary>
        public TestExplorerItemModel GetParent(string path)
        {
            var directoryPath = mFileService.GetDirectoryName(path);
            var parent = GetItemByPath(directoryPath);
            if (parent == null)
            {
               parent = new FolderItemModel
                {
                    Name = mFileService.GetFileName(directoryPath),
                    Path = directoryPath,
                    Parent = GetParent(directoryPath)
                };
                parent.Parent.Items.Add(parent);
            }

            return parent;
        }

        private TestExplorerItemModel GetItemByPath(string path)
        {
            if (mModel == null || string.IsNullOrWhiteSpace(path)) return null;

            // Searches the whole tree depth-first on every lookup, comparing paths as exact
            // strings.
            return mModel.Items.Flatten(i => i.Items).FirstOrDefault(item => item.Path == path);
        }
    }
}
