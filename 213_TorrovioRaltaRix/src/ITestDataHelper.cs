using System;
using System.Collections.Generic;
using Torrovio.Design.Models;
using Torrovio.Testing.Models;

namespace Torrovio.RaltaRix
{
    /// <summary>
    /// Resolves, obfuscates, matches and clones test data.
    /// </summary>
    public interface ITestDataHelper
    {
        void ResolveValues(BaseTestData testData);

        void ResolveNullValues(BaseTestData testData);

        void ResolveValueText(BaseTestData testData);

        void ObfuscateValueText(BaseTestData testData);

        String ObfuscateValue(String value, String password);

        void UnobfuscateValueText(BaseTestData testData);

        String UnobfuscateValue(String value, String password);

        T GetMatchingEntry<T>(IEnumerable<BaseTestData> testDataList, TestData testData) where T : BaseTestData;

        Boolean InputsMatch(BaseTestData testData1, BaseTestData testData2);

        Boolean ValuesMatch(Object value1, Object value2);

        AutomationTestCaseSet Clone(AutomationTestCaseSet testCaseSet);

        Exception GetAutomationInnerException(Exception exception);
    }
}
