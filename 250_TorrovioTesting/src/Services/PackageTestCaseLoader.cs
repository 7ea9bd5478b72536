using System;
using System.IO;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Loads the test case package ('&lt;package name&gt;.pTests') that the designer writes beside a package.
    /// </summary>
    [Service(typeof(IPackageTestCaseLoader), ServiceType.Transient, SupportedContainers.All)]
    public class PackageTestCaseLoader : IPackageTestCaseLoader
    {
        private readonly IPersistenceService mPersistenceService;
        private readonly IFileService mFileService;
        private readonly ITestDataHelper mTestDataHelper;

        public PackageTestCaseLoader(IPersistenceService persistenceService, IFileService fileService, ITestDataHelper testDataHelper)
        {
            mPersistenceService = persistenceService;
            mFileService = fileService;
            mTestDataHelper = testDataHelper;
        }

        /// <inheritdoc/>
        public TestCasePackage LoadTestCasesForPackage(string packageUri)
        {
            if (string.IsNullOrWhiteSpace(packageUri))
            {
                throw new ArgumentNullException(nameof(packageUri));
            }

            var path = Path.ChangeExtension(packageUri, TestingConsts.PACKAGE_TESTS_FILE_EXTENSION);

            var testCasePackage = mFileService.FileExists(path) ? mPersistenceService.Load<TestCasePackage>(path) : null;

            // The file keeps each value as its text; the runs need the values.
            testCasePackage?.AutomationTestCases.ForEach(s => s.TestCases.ForEach(mTestDataHelper.ResolveValues));

            return testCasePackage;
        }
    }
}
