using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Keeps each automation's test data set in the automation's "TestData" resource file, as
    /// <see cref="TestCaseLoader"/> keeps its test cases: values are stored as text, sensitive ones obfuscated,
    /// and callers always get and give copies.
    /// </summary>
    [Service(typeof(ITestDataLoader), ServiceType.Singleton, SupportedContainers.Studio)]
    public class TestDataLoader : ITestDataLoader
    {
        private readonly ITestDataResourceHelper mTestDataResourceHelper;
        private readonly ITestDataHelper mTestDataHelper;
        private readonly ISerializerService mSerializerService;
        private readonly ITypeResolutionService mTypeResolutionService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IFileSupportService mFileSupportService;

        public TestDataLoader(ITestDataResourceHelper testDataResourceHelper, ITestDataHelper testDataHelper, ISerializerService serializerService,
            ITypeResolutionService typeResolutionService, IWorkspaceIndexService workspaceIndexService, IFileSupportService fileSupportService)
        {
            mTestDataResourceHelper = testDataResourceHelper;
            mTestDataHelper = testDataHelper;
            mSerializerService = serializerService;
            mTypeResolutionService = typeResolutionService;
            mWorkspaceIndexService = workspaceIndexService;
            mFileSupportService = fileSupportService;
        }

        public AutomationTestDataSet GetTestDataSet(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            var resourceManager = mTestDataResourceHelper.GetResourceManager(automationId, TestingConsts.TEST_DATA_RESOURCE_NAME, false);
            var stored = resourceManager?.Get<AutomationTestDataSet>(TestingConsts.TEST_DATA_RESOURCE_NAME);
            if (stored == null)
            {
                return null;
            }

            var testDataSet = Clone(stored);
            foreach (var testData in testDataSet.TestDataEntries)
            {
                testData.ParamTestDataEntries.Where(IsSensitive).ForEach(p => p.ValueText = mTestDataHelper.UnobfuscateValue(p.ValueText, p.Name));
                mTestDataHelper.ResolveValues(testData);
            }

            return testDataSet;
        }

        /// <summary>
        /// The test data sets of every automation of the workspace that has one.
        /// </summary>
        public IEnumerable<AutomationTestDataSet> GetTestDataSets()
        {
            return mWorkspaceIndexService.GetAllFiles()
                .Where(file => !string.IsNullOrEmpty(file.Id) && mFileSupportService.GetFileType(file.Path) == KnownFileType.Automation)
                .Select(file => GetTestDataSet(new ComponentIdentity(file.Id)))
                .Where(testDataSet => testDataSet != null)
                .ToList();
        }

        public void UpdateTestDataSet(ComponentIdentity automationId, AutomationTestDataSet testDataSet)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (testDataSet == null)
            {
                throw new ArgumentNullException(nameof(testDataSet));
            }

            // The values are written as text first (the text is what the resource file keeps).
            testDataSet.TestDataEntries.ForEach(mTestDataHelper.ResolveValueText);

            var stored = Clone(testDataSet);
            foreach (var testData in stored.TestDataEntries)
            {
                testData.ParamTestDataEntries.Where(IsSensitive).ForEach(p => p.ValueText = mTestDataHelper.ObfuscateValue(p.ValueText, p.Name));
            }

            var resourceManager = mTestDataResourceHelper.GetResourceManager(automationId, TestingConsts.TEST_DATA_RESOURCE_NAME, true);
            resourceManager.AddObject(TestingConsts.TEST_DATA_RESOURCE_NAME, stored);
            resourceManager.Save();
        }

        public void DeleteTestDataSet(ComponentIdentity automationId)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            mTestDataResourceHelper.DeleteResourceFile(automationId, TestingConsts.TEST_DATA_RESOURCE_NAME);
        }

        private AutomationTestDataSet Clone(AutomationTestDataSet testDataSet)
        {
            return mSerializerService.Deserialize<AutomationTestDataSet>(mSerializerService.Serialize(testDataSet));
        }

        private bool IsSensitive(ParamTestData paramTestData)
        {
            return !string.IsNullOrEmpty(paramTestData.ValueText)
                && typeof(SensitiveData).IsAssignableFrom(mTypeResolutionService.GetType(paramTestData.TypeName, false));
        }
    }
}
