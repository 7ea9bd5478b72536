using System;
using System.IO;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Writes a test run as JSON, to the given file or to the default test result file in the
    /// current directory.
    /// </summary>
    [Service(typeof(ITestRunReporter), ServiceType.Transient, SupportedContainers.All)]
    public class TestRunReporter : ITestRunReporter
    {
        private readonly IPersistenceService mPersistenceService;

        public TestRunReporter(IPersistenceService persistenceService)
        {
            mPersistenceService = persistenceService;
        }

        /// <inheritdoc/>
        public bool ReportResults(ProjectTestRun projectTestRun, string outputFile, out string outputPath)
        {
            if (projectTestRun == null)
            {
                throw new ArgumentNullException(nameof(projectTestRun));
            }

            outputPath = Path.GetFullPath(string.IsNullOrWhiteSpace(outputFile) ? TestingConsts.DEFAULT_TEST_RESULT_FILE : outputFile);

            return mPersistenceService.Save(outputPath, projectTestRun);
        }
    }
}
