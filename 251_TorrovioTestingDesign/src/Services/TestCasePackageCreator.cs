/*
 * Builds one test package file for the whole workspace. Every automation design component is
 * turned into a ComponentIdentity, and ITestCaseManager is asked for its test case set. Only sets
 * that contain test cases go into a TestCasePackage. The package then gets the project id and the
 * SUPPRESS_PROJECT_STARTED setting, and IPersistenceService saves it to
 * outputDirectory/packageName plus the package extension. The method returns false and writes
 * nothing only when no set had test cases and no file already exists at that path.
 */
using RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Settings;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Testing.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torrovio.Testing.Design.Services
{
    [Service(typeof(ITestCasePackageCreator), ServiceType.Singleton, SupportedContainers.Design)]
    public class TestCasePackageCreator : ITestCasePackageCreator
    {
        private readonly ITestCaseManager mTestCaseManager;
        private readonly IDirectoryService mDirectoryService;
        private readonly IPersistenceService mPersistenceService;
        private readonly IProjectInformationService mProjectInfoService;
        private readonly IWorkspaceHelperService mWorkspaceHelperService;
        private readonly ILogger mLogger;
        private readonly IWorkspaceSettingsService mWorkspaceSettingsService;
        private readonly IFileService mFileService;

        public TestCasePackageCreator(ITestCaseManager testCaseManager, IDirectoryService directoryService, IPersistenceService persistenceService, IProjectInformationService projectInfoService, IWorkspaceHelperService workspaceHelperService, ILogger logger, IWorkspaceSettingsService workspaceSettingsService,
            IFileService fileService)
        {
            mTestCaseManager = testCaseManager;
            mDirectoryService = directoryService;
            mPersistenceService = persistenceService;
            mProjectInfoService = projectInfoService;
            mWorkspaceHelperService = workspaceHelperService;
            mLogger = logger;
            mWorkspaceSettingsService = workspaceSettingsService;
            mFileService = fileService;
        }

        /// <summary>
        /// Creates the test case package.
        /// </summary>
        /// <param name="outputDirectory">The output directory.</param>
        /// <param name="packageName">Name of the package.</param>
        /// <returns>True if the package file was written; otherwise false.</returns>
        public bool CreateTestCasePackage(string outputDirectory, string packageName)
        {
            // Empty strings are rejected like null, so the path built below always has both parts.
            if (string.IsNullOrEmpty(outputDirectory))
            {
                throw new ArgumentNullException(nameof(outputDirectory));
            }

            if (string.IsNullOrEmpty(packageName))
            {
                throw new ArgumentNullException(nameof(packageName));
            }

            // Select is lazy, so component files are mapped to identities one at a time as the
            // loop below consumes them.
            IEnumerable<ComponentIdentity> automationIds = mWorkspaceHelperService.GetDesignComponentFiles(DesignComponentKind.Automation).Select(f => new ComponentIdentity(f.Id));

            TestCasePackage testCasePackage = new TestCasePackage();

            foreach (ComponentIdentity automationId in automationIds)
            {
                // A null set and a set with zero test cases are treated alike; neither is added to
                // the package.
                AutomationTestCaseSet automationTestCaseSet = mTestCaseManager.GetTestCaseSet(automationId);

                // Only add automation test case set if not null and it contains test cases. No point in adding an empty / null set.
                if (automationTestCaseSet != null && automationTestCaseSet.TestCases.Any())
                {
                    testCasePackage.AutomationTestCases.Add(automationTestCaseSet);
                }
            }

            // For example, outputDirectory "out" and packageName "Proj" give Path.Combine("out",
            // "Proj" + PACKAGE_TESTS_FILE_EXTENSION). The existence check that follows uses this
            // same path.
            string path = Path.Combine(outputDirectory, packageName + TestingConsts.PACKAGE_TESTS_FILE_EXTENSION);

            // If we don't have any test cases and there are no pre-existing sets just quit.
            if (!mFileService.FileExists(path) && !testCasePackage.AutomationTestCases.Any())
            {
                // Reached only when the package is empty and no file exists yet. If a file already
                // exists, an empty package is still saved over it, so it no longer holds earlier
                // sets.
                mLogger.LogInformation<TestCasePackageCreator>(StudioLoggerConsts.UNIT_TESTS,
                    "Project does not contain test cases. No test case file created.");
                return false;
            }

            // The directory is created only after deciding to write, so a false return leaves no
            // new directory behind.
            if (!mDirectoryService.DirectoryExists(outputDirectory))
            {
                mDirectoryService.CreateDirectory(outputDirectory);
            }
            
            testCasePackage.ProjectId = mProjectInfoService.ProjectId;
            // false is passed as the default, used when the workspace has no value for this
            // setting.
            testCasePackage.SuppressProjectStarted = mWorkspaceSettingsService.GetSettingValue(ProjectSettingsConsts.SUPPRESS_PROJECT_STARTED, false);

            // Save comes last, after ProjectId and SuppressProjectStarted are set, so the written
            // file includes both.
            mPersistenceService.Save(path, testCasePackage);
            return true;
        }
    }
}
