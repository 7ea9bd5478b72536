/*
 * Gives callers an automation's stored test cases as JSON or as a count. The set is read through
 * the test explorer service and serialized through the serializer service. Both methods reject a
 * null or empty automation identity.
 */
using System;
using Torrovio.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Provides implementation of IUnitTestsSerializer service which is used to serialize/deserialize unit test objects.
    /// </summary>
    [Service(typeof(IUnitTestsSerializer), ServiceType.Singleton, SupportedContainers.All)]
    public class UnitTestsSerializer : IUnitTestsSerializer
    {
        private readonly ITestExplorerService mTestExplorerService;
        private readonly ISerializerService mSerializerService;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitTestsSerializer"/> class.
        /// </summary>
        /// <param name="testExplorerService">The test explorer service.</param>
        /// <param name="serializerService">The Serializer service.</param>        
        public UnitTestsSerializer(ITestExplorerService testExplorerService, ISerializerService serializerService)
        {
            mTestExplorerService = testExplorerService;
            mSerializerService = serializerService;
        }

        /// <summary>
        /// Returned instead of serialized output, so callers get an empty JSON object when an
        /// automation has no test cases.
        /// </summary>
        private const string EMPTY_TEST_CASES_JSON = "{}";

        /// <summary>
        /// Gets the test cases for the given automation as JSON
        /// </summary>
        public string GetTestCasesJson(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            // The set is fetched again on each call; nothing is cached here.
            var testCaseSet = mTestExplorerService.GetTestCaseSet(automationId);   

            // A missing set and a set with zero test cases are treated alike. Only a set with at
            // least one case is serialized in full.
            if (testCaseSet == null || testCaseSet.TestCases.Count == 0)
            {
                return EMPTY_TEST_CASES_JSON;
            }            

            return mSerializerService.Serialize(testCaseSet);
        }

        /// <summary>
        /// Gets the number of test cases for the given automation
        /// </summary>
        public int GetTestCaseCount(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }
            var testCaseSet = mTestExplorerService.GetTestCaseSet(automationId);

            // A missing set counts as 0 test cases.
            return testCaseSet?.TestCases.Count ?? 0;
        }
    }
}
