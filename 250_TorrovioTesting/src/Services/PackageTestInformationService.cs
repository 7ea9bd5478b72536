using System;
using System.Linq;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.Runtime.Core.Services;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Gathers the tests of a package: the test case sets stored beside it and its legacy test automations.
    /// </summary>
    [Service(typeof(IPackageTestInformationService), ServiceType.Transient, SupportedContainers.All)]
    public class PackageTestInformationService : IPackageTestInformationService
    {
        private readonly IPackageTestCaseLoader mPackageTestCaseLoader;
        private readonly ILegacyTestResolver mLegacyTestResolver;

        public PackageTestInformationService(IPackageTestCaseLoader packageTestCaseLoader, ILegacyTestResolver legacyTestResolver)
        {
            mPackageTestCaseLoader = packageTestCaseLoader;
            mLegacyTestResolver = legacyTestResolver;
        }

        /// <inheritdoc/>
        public ProjectTestInformation GetTestInformation(IRuntime runtime, IRuntimePackage runtimePackage, bool includeLegacyTests)
        {
            if (runtime == null)
            {
                throw new ArgumentNullException(nameof(runtime));
            }

            if (runtimePackage == null)
            {
                throw new ArgumentNullException(nameof(runtimePackage));
            }

            var testInformation = new ProjectTestInformation();

            var testCasePackage = mPackageTestCaseLoader.LoadTestCasesForPackage(runtimePackage.Uri);
            if (testCasePackage != null)
            {
                testInformation.AutomationTestCaseSets.AddRange(testCasePackage.AutomationTestCases.Where(s => s.TestCases.Any()));
            }

            if (includeLegacyTests)
            {
                // An automation that has test cases is tested by them, not as a legacy test.
                testInformation.LegacyTestAutomationIds.AddRange(mLegacyTestResolver.GetTestIds(runtime, runtimePackage)
                    .Where(id => !testInformation.AutomationTestCaseSets.Any(s => s.AutomationId == id)));
            }

            return testInformation;
        }
    }
}
