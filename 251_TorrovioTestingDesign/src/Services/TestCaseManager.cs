/*
 * Keeps the test cases of each automation, keyed by its ComponentIdentity, by reading the
 * automation's test case set from the loader, changing it in memory and writing the whole set back
 * through UpdateTestCaseSet. All nine public methods reject a null or empty automation id before
 * touching the loader. The save paths first serialize each parameter entry's Value into ValueText,
 * so the stored text matches the object values. Only SaveTestCase can build a set with a method
 * signature and notify the test explorer index.
 */
using System;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Shared;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;
using Torrovio.Runtime.Core;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Registered as a singleton in the Design and Studio containers; it keeps no state of its own
    /// besides the injected services, so all test data lives behind the loader.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(ITestCaseManager), Torrovio.RaltaRix.ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.Design | Torrovio.RaltaRix.SupportedContainers.Studio)]
    public class TestCaseManager : ITestCaseManager
    {
        /// <summary>
        /// Every read and every read-modify-write of a test case set goes through this loader.
        /// </summary>
        private readonly ITestCaseLoader mTestCaseLoader;
        private readonly ISerializerService mSerializerService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IReflectorService mReflectorService;
        private readonly ITestExplorerIndexService mTestExplorerIndexService;

        /// <summary>
        /// Stores the injected services as given; none is checked for null here.
        /// </summary>
        public TestCaseManager(ITestCaseLoader testCaseLoader, ISerializerService serializerService, IComponentInfoService componentInfoService, IReflectorService reflectorService, ITestExplorerIndexService testExplorerIndexService)
        {
            mTestCaseLoader = testCaseLoader;
            mSerializerService = serializerService;
            mComponentInfoService = componentInfoService;
            mReflectorService = reflectorService;
            mTestExplorerIndexService = testExplorerIndexService;
        }
        
        public void UpdateTestCaseSetupInfo(ComponentIdentity automationId, ComponentIdentity setupAutomationId, ComponentIdentity teardownAutomationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException(nameof(automationId));

            // With no stored set, a new empty one is created, so setup and cleanup ids can be
            // saved before any test case exists.
            AutomationTestCaseSet testCaseSet = mTestCaseLoader.GetTestCaseSet(automationId) ?? new AutomationTestCaseSet();

            // Null ids are stored as given, which clears any earlier setup or cleanup id.
            testCaseSet.SetupAutomationId = setupAutomationId;
            testCaseSet.CleanupAutomationId = teardownAutomationId;

            mTestCaseLoader.UpdateTestCaseSet(automationId, testCaseSet);
        }

        public bool SaveTestCase(ComponentIdentity automationId, TestCase testCase)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException(nameof(automationId));
            if (testCase == null)
                throw new ArgumentNullException(nameof(testCase));

            // With no stored set, a new one is built whose Signature comes from the first dynamic
            // method of the design component; an automation with no such method throws
            // ApplicationException and nothing is written.
            var testCaseSet = mTestCaseLoader.GetTestCaseSet(automationId);
            if (testCaseSet == null)
            {
                var metadata = mComponentInfoService.GetDesignComponent(automationId);
                var method = mReflectorService.GetDynamicMethods(metadata).FirstOrDefault();
                if (method == null)
                    throw new ApplicationException($"Cannot add test case for automation without entry point.  AutomationId: {automationId}");
                    
                testCaseSet = new AutomationTestCaseSet
                {
                    AutomationId = automationId,
                    Signature = new global::RaltaRix.CrossPlatform.Prototypes.MethodPrototypeSlim(method)
                };
            }

            // Cases are matched by TestCaseId: a match is replaced at its own position, otherwise
            // the case is appended. For example, with cases [A, B, C], saving B' with B's id gives
            // [A, B', C].
            var existingTestCase = testCaseSet.TestCases.FirstOrDefault(tc => tc.TestCaseId == testCase.TestCaseId);
            if (existingTestCase == null)
            {
                testCaseSet.TestCases.Add(testCase);
            }
            else
            {
                var index = testCaseSet.TestCases.IndexOf(existingTestCase);
                testCaseSet.TestCases[index] = testCase;
            }

            foreach (var entry in testCase.ParamTestDataEntries)
            {
                // A null Value gives a null ValueText rather than a serialized null.
                entry.ValueText = entry.Value == null ? null : mSerializerService.Serialize(entry.Value);
            }

            mTestCaseLoader.UpdateTestCaseSet(automationId, testCaseSet);
            // The index is notified only after the write, so it sees the saved state; the method
            // returns true on every path that does not throw.
            mTestExplorerIndexService.NotifyTestCaseSaved(automationId, testCase);
            return true;
        }

        public void SaveAutomation(ComponentIdentity automationId, AutomationTestCaseSet testCaseSet)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException(nameof(automationId));
            if (testCaseSet == null)
                throw new ArgumentNullException(nameof(testCaseSet));

            // The given set is written as it stands, without reading the stored one, so it
            // replaces the stored set wholesale and the explorer index is not notified.
            foreach (var testCase in testCaseSet.TestCases)
            {
                foreach (var entry in testCase.ParamTestDataEntries)
                {
                    entry.ValueText = entry.Value == null ? null : mSerializerService.Serialize(entry.Value);
                }
            }

            mTestCaseLoader.UpdateTestCaseSet(automationId, testCaseSet);
        }

        public void RemoveTestCase(ComponentIdentity automationId, ComponentIdentity testCaseId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException(nameof(automationId));
            if (ComponentIdentity.IsNullOrEmpty(testCaseId))
                throw new ArgumentNullException(nameof(testCaseId));

            // A missing set or test case is a silent no-op, and nothing is written back.
            var testCaseSet = mTestCaseLoader.GetTestCaseSet(automationId);
            if (testCaseSet == null)
                return;

            // SingleOrDefault throws InvalidOperationException if two cases share this id, whereas
            // the other lookups here take the first match.
            var testCase = testCaseSet.TestCases.SingleOrDefault(tc => tc.TestCaseId == testCaseId);
            if (testCase == null)
                return;

            testCaseSet.TestCases.Remove(testCase);
            mTestCaseLoader.UpdateTestCaseSet(automationId, testCaseSet);
        }

        public AutomationTestCaseSet GetTestCaseSet(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException(nameof(automationId));

            return mTestCaseLoader.GetTestCaseSet(automationId);
        }

        public TestCase GetTestCase(ComponentIdentity automationId, ComponentIdentity testCaseId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException(nameof(automationId));
            if (ComponentIdentity.IsNullOrEmpty(testCaseId))
                throw new ArgumentNullException(nameof(testCaseId));

            var testPack = mTestCaseLoader.GetTestCaseSet(automationId);
            // The null-conditionals make a missing set return null instead of throwing.
            var cases = testPack?.TestCases;
            return cases?.FirstOrDefault(t => t.TestCaseId == testCaseId);
        }

        public bool SaveTestCaseSet(ComponentIdentity automationId, System.Collections.Generic.IEnumerable<TestCase> testCases)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException(nameof(automationId));
            if (testCases == null)
                throw new ArgumentNullException(nameof(testCases));

            // Stored cases are cleared and replaced by the given sequence in its order; an empty
            // sequence leaves the set with no cases. A newly created set gets an AutomationId but
            // no Signature.
            var testCaseSet = mTestCaseLoader.GetTestCaseSet(automationId) ?? new AutomationTestCaseSet { AutomationId = automationId };
            testCaseSet?.TestCases.Clear();

            foreach (var testCase in testCases)
            {
                foreach (var entry in testCase.ParamTestDataEntries)
                {
                    // Each case's parameter values are serialized before it is added, as in the
                    // other save paths.
                    entry.ValueText = entry.Value == null ? null : mSerializerService.Serialize(entry.Value);
                }
                testCaseSet?.TestCases.Add(testCase);
            }
            mTestCaseLoader.UpdateTestCaseSet(automationId, testCaseSet);
            return true; 
        }

        public void UpdateTestCaseStatus(ComponentIdentity automationId, ComponentIdentity testCaseId, ExecutionStatus executionStatus)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException(nameof(automationId));
            if (ComponentIdentity.IsNullOrEmpty(testCaseId))
                throw new ArgumentNullException(nameof(testCaseId));

            // Only ExecutionStatus changes on the first case with this id; if the set or case is
            // missing, nothing is written.
            var testCaseSet = mTestCaseLoader.GetTestCaseSet(automationId);
            if (testCaseSet == null)
                return;

            var testCases = testCaseSet.TestCases.FirstOrDefault(tc => tc.TestCaseId == testCaseId);
            if (testCases == null)
                return;
                
            testCases.ExecutionStatus = executionStatus;
            mTestCaseLoader.UpdateTestCaseSet(automationId, testCaseSet);
        }

        public void UpdateSignature(ComponentIdentity automationId, AutomationTestCaseSet testCaseSet)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException(nameof(automationId));
            if (testCaseSet == null)
                throw new ArgumentNullException(nameof(testCaseSet));

            // With no stored set, the incoming set is ignored entirely.
            var existingTestCaseSet = mTestCaseLoader.GetTestCaseSet(automationId);
            if (existingTestCaseSet == null)
                return;

            // The stored set takes the incoming Signature; then each incoming case that matches a
            // stored case by id replaces that case's parameters, return data and outcome
            // conditions. Incoming cases with no match are not added, and stored cases absent from
            // the incoming set are kept unchanged.
            existingTestCaseSet.Signature = testCaseSet.Signature;
            testCaseSet.TestCases.ForEach(tc =>
            {
                var existing = existingTestCaseSet.TestCases.FirstOrDefault(i => i.TestCaseId == tc.TestCaseId);
                if (existing != null)
                {
                    existing.ParamTestDataEntries.Clear();
                    // ValueText is not re-serialized here, so the entries keep whatever text they
                    // carried in the incoming set.
                    existing.ParamTestDataEntries.AddRange(tc.ParamTestDataEntries);
                    existing.ReturnTestData = tc.ReturnTestData;
                    existing.OutcomeConditions.Clear();
                    existing.OutcomeConditions.AddRange(tc.OutcomeConditions);
                }
            });

            mTestCaseLoader.UpdateTestCaseSet(automationId, existingTestCaseSet);
        }
    }
}
