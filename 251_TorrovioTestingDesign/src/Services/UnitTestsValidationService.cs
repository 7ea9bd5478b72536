/*
 * Answers whether an automation has at least one test case by asking the test explorer service for
 * its test case set. The class keeps only that service reference and caches nothing.
 */
using System;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.RaltaRix.Design;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Provides implementation of the IUnitTestsValidationService service to find whether unit tests are defined.
    /// </summary>
    [Service(typeof(IUnitTestsValidationService), ServiceType.Singleton, SupportedContainers.All)]
    public class UnitTestsValidationService : IUnitTestsValidationService
    {
        private readonly ITestExplorerService mTestExplorerService;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitTestsValidationService"/> class.
        /// </summary>
        /// <param name="testExplorerService">The test explorer service.</param>
        public UnitTestsValidationService(ITestExplorerService testExplorerService)
        {
            mTestExplorerService = testExplorerService;
        }

        /// <summary>
        /// Checks whether the given  automation has unit tests . i.e. Atleast one test case defined.
        /// </summary>
        public bool ContainsTests(ComponentIdentity automationId)
        {
            // A null or empty identity throws rather than returning false.
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            var testCaseSet = mTestExplorerService.GetTestCaseSet(automationId); 

            // No set and an empty set both give false, while a set holding 2 cases gives true.
            return testCaseSet != null && testCaseSet.TestCases.Count > 0;
        }
    }
}
