/*
 * Records, removes and lists the test data captured for automations, keeping one stored set per
 * automation id. Every call goes through the loader to read or write the sets. When data is added,
 * the factory turns raw parameter and return values into entries, the helper finds an existing
 * matching entry, and the set is trimmed before it is written back. Sets are created on demand
 * from the automation's entry-point signature. Reads give back the loader's entries directly, or
 * empty results when nothing is stored.
 */
using RaltaRix.Automation;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Torrovio.Testing.Design.Services
{
    [Service(typeof(ITestDataService), ServiceType.Internal, SupportedContainers.VSCode | SupportedContainers.Studio)]
    public class TestDataService : ITestDataService
    {
        /// <summary>
        /// Upper bound on entries kept per automation; with 1, each add leaves only the newest
        /// entry in the set.
        /// </summary>
        private const int ENTRIES_TO_KEEP = 1;
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly ITestDataHelper mTestDataHelper;
        private readonly ITestDataLoader mTestDataLoader;
        private readonly ITestDataFactory mTestDataFactory;

        public TestDataService(
            IComponentDictionaryService componentDictionary,
            ITestDataHelper testDataHelper,
            ITestDataLoader testDataLoader,
            ITestDataFactory testDataFactory)
        {
            mComponentDictionary = componentDictionary;
            mTestDataHelper = testDataHelper;
            mTestDataLoader = testDataLoader;
            mTestDataFactory = testDataFactory;
        }

        public void AddTestData(ComponentIdentity automationId, object?[] paramValues, object? returnValue)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            // Looks the automation up as a design component; it must expose an entry point, or it
            // cannot take test data.
            var automator = mComponentDictionary.GetDesignComponent<IAutomator>(automationId, true);
            var entryPoint = automator.GetEntryPointMethodInfo();
            if (entryPoint == null)
            {
                throw new ApplicationException($"Cannot add test data for automation without entry point.  AutomationId: {automationId}");
            }

            // A missing set is not an error: a new one is created and stamped with the entry-point
            // signature, but it is only stored by the update at the end.
            var testDataSet = mTestDataLoader.GetTestDataSet(automationId);
            if (testDataSet == null)
            {
                testDataSet = new AutomationTestDataSet
                {
                    AutomationId = automationId,
                    Signature = new MethodPrototypeSlim(entryPoint)
                };
            }

            // Both timestamps start at the same instant; if a matching entry exists, its creation
            // time is carried over below so only LastUsedTime reflects this call.
            var timeNow = DateTime.Now;
            var newTestData = new TestData
            {
                CreateTime = timeNow,
                LastUsedTime = timeNow
            };
            var paramTestData = mTestDataFactory.CreateTestData(automationId, paramValues, returnValue, out var returnTestData, false);
            newTestData.ParamTestDataEntries.AddRange(paramTestData);
            newTestData.ReturnTestData = returnTestData;

            // Matching is decided by the helper rather than by reference, so an equivalent
            // recording replaces the old entry instead of duplicating it.
            var existingTestData = mTestDataHelper.GetMatchingEntry<TestData>(testDataSet.TestDataEntries, newTestData);
            if (existingTestData != null)
            {
                newTestData.CreateTime = existingTestData.CreateTime;
                testDataSet.TestDataEntries.Remove(existingTestData);
            }

            // New entries go at the end, so the oldest sit at the front and trimming removes from
            // index 0; e.g. with 2 entries, 2 - 1 = 1 is removed, leaving just the entry added
            // here.
            testDataSet.TestDataEntries.Add(newTestData);
            if (testDataSet.TestDataEntries.Count > ENTRIES_TO_KEEP)
            {
                var entriesToKeep = Math.Min(testDataSet.TestDataEntries.Count, ENTRIES_TO_KEEP);
                var entriesToRemove = testDataSet.TestDataEntries.Count - entriesToKeep;
                if (entriesToRemove > 0)
                {
                    testDataSet.TestDataEntries.RemoveRange(0, entriesToRemove);
                }
            }

            // Writes the whole set back, so the replacement and trimming above only take effect
            // through this call.
            mTestDataLoader.UpdateTestDataSet(automationId, testDataSet);
        }

        public void RemoveTestData(ComponentIdentity automationId, TestData entry)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            var testDataSet = mTestDataLoader.GetTestDataSet(automationId);
            if (testDataSet == null)
            {
                // no test data for automation, nothing to remove
                return;
            }
            // The entry passed in need not be the stored instance; the helper locates the stored
            // equivalent, and nothing is written when none matches.
            var existingTestData = mTestDataHelper.GetMatchingEntry<TestData>(testDataSet.TestDataEntries, entry);
            if (existingTestData == null)
            {
                // not matching entry found, nothing to remove
                return;
            }
            testDataSet.TestDataEntries.Remove(existingTestData);
            mTestDataLoader.UpdateTestDataSet(automationId, testDataSet);
        }

        public void ClearTestData(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            // Drops the automation's whole set in one call instead of removing its entries one by
            // one.
            mTestDataLoader.DeleteTestDataSet(automationId);
        }

        public IEnumerable<TestData> GetAllTestData(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            var testDataSet = mTestDataLoader.GetTestDataSet(automationId);
            // Returns the stored list itself, or an empty sequence when the automation has no set.
            return testDataSet?.TestDataEntries ?? Enumerable.Empty<TestData>();
        }

        public IDictionary<ComponentIdentity, IEnumerable<TestData>> GetAllTestData()
        {
            var allTestData = mTestDataLoader.GetTestDataSets();
            if (!allTestData.Any())
            {
                return new Dictionary<ComponentIdentity, IEnumerable<TestData>>();
            }

            // Keys on AutomationId; ToDictionary throws if two sets share the same id.
            return allTestData.ToDictionary(testDataSet => testDataSet.AutomationId, testDataSet => testDataSet.TestDataEntries.AsEnumerable());
        }
    }
}
