using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using Torrovio.RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Serialization;
using RaltaRix.Utils.Extensions;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Shared;
using Torrovio.Testing.Models;
using Newtonsoft.Json;

namespace Torrovio.Testing.Services
{
    [Service(typeof(ITestDataHelper), ServiceType.Pooled, Containers = SupportedContainers.Desktop | SupportedContainers.Network)]
    public class TestDataHelper : ITestDataHelper
    {
        private readonly ISerializerService mSerializerService;
        private readonly ITypeResolutionService mTypeResolutionService;
        private readonly ILogger mLogger;

        private readonly IObfuscationService mObfuscationService;

        public TestDataHelper(ISerializerService serializerService, ITypeResolutionService typeResolutionService, ILogger logger, IObfuscationService obfuscationService)
        {
            mSerializerService = serializerService;
            mTypeResolutionService = typeResolutionService;
            mLogger = logger;
            mObfuscationService = obfuscationService;
        }

        public void ResolveValues(BaseTestData testData)
        {
            if (testData == null)
            {
                throw new ArgumentNullException(nameof(testData));
            }

            // Each parameter is resolved from its text first, then the return entry if there is
            // one.
            testData.ParamTestDataEntries.ForEach(this.SetValue);

            if (testData.ReturnTestData != null)
            {
                SetValue(testData.ReturnTestData);
            }
        }

        public void ResolveNullValues(BaseTestData testData)
        {
            if (testData == null)
            {
                throw new ArgumentNullException(nameof(testData));
            }

            // Only parameters still lacking a value are resolved, but the return entry is always
            // re-resolved.
            testData.ParamTestDataEntries.Where(p => p.Value == null).ForEach(this.SetValue);

            if (testData.ReturnTestData != null)
            {
                SetValue(testData.ReturnTestData);
            }
        }

        public void ResolveValueText(BaseTestData testData)
        {
            if (testData == null)
            {
                throw new ArgumentNullException(nameof(testData));
            }

            // This is the reverse of ResolveValues: each ValueText is rewritten from the current
            // Value.
            testData.ParamTestDataEntries.ForEach(this.SetValueText);

            if (testData.ReturnTestData != null)
            {
                SetValueText(testData.ReturnTestData);
            }
        }

        public void ObfuscateValueText(BaseTestData testData)
        {
            if (testData == null)
            {
                throw new ArgumentNullException(nameof(testData));
            }

            testData.ParamTestDataEntries.ForEach(data =>
            {
                if (String.IsNullOrEmpty(data.ValueText))
                    return;

                data.ValueText = this.ObfuscateValue(data.ValueText, data.Name);
            });
        }

        public String ObfuscateValue(String value, String password)
        {
            if (String.IsNullOrWhiteSpace(value))
                throw new ArgumentNullException(nameof(value));

            if (String.IsNullOrWhiteSpace(password))
                throw new ArgumentNullException(nameof(password));

            return $"$[{mObfuscationService.Obfuscate(value, password)}]";
        }

        public void UnobfuscateValueText(BaseTestData testData)
        {
            if (testData == null)
            {
                throw new ArgumentNullException(nameof(testData));
            }

            testData.ParamTestDataEntries.ForEach(data =>
            {
                // Each entry is decrypted with its own name as password; text without the "$[...]"
                // marker is left as it was.
                data.ValueText = this.UnobfuscateValue(data.ValueText, data.Name);
            });
        }

        public String UnobfuscateValue(String value, String password)
        {
            if (String.IsNullOrWhiteSpace(value))
                throw new ArgumentNullException(nameof(value));

            if (String.IsNullOrWhiteSpace(password))
                throw new ArgumentNullException(nameof(password));

            var val = value;

            // The marker needs at least one character inside: "$[a]" (length 4) passes, while
            // "$[]" (length 3) does not.
            if (!string.IsNullOrEmpty(val) && val.Length > 3 && val[0] == '$' && val[1] == '[' && val[val.Length - 1] == ']')
            {
                // Strips the two leading marker characters and the trailing one: "$[abc]" has
                // length 6, so Substring(2, 3) gives "abc".
                val = val.Substring(2, val.Length - 3);

                try
                {
                    // If decryption throws, the stripped inner text is returned instead of the
                    // original marked value.
                    val = mObfuscationService.Unobfuscate(val, password);
                }
                catch
                {
                    // Do nothing.
                }
            }

            return val;
        }

        public T GetMatchingEntry<T>(IEnumerable<BaseTestData> testDataList, TestData testData) where T : BaseTestData
        {
            if (testDataList == null)
            {
                throw new ArgumentNullException(nameof(testDataList));
            }

            if (testData == null)
            {
                throw new ArgumentNullException(nameof(testData));
            }

            // Returns the first entry whose inputs match. If that entry is not a T, the cast
            // yields null and later entries are not tried.
            foreach (var testDataEntry in testDataList)
            {
                if (InputsMatch(testData, testDataEntry))
                {
                    return testDataEntry as T;
                }
            }

            return null;
        }

        public Boolean InputsMatch(BaseTestData testData1, BaseTestData testData2)
        {
            if (testData1 == null)
            {
                throw new ArgumentNullException(nameof(testData1));
            }
            if (testData2 == null)
            {
                throw new ArgumentNullException(nameof(testData2));
            }

            // Only testData1's input parameters are checked, each against the input parameter of
            // the same name in testData2. Extra inputs in testData2 are ignored, so the check runs
            // in one direction only.
            IEnumerable<ParamTestData> testData1InputParameterTestData = testData1.ParamTestDataEntries.Where(p => p.IsIn);

            foreach (ParamTestData paramTestData1 in testData1InputParameterTestData)
            {
                ParamTestData paramTestData2 = GetMatchingParamTestData(testData2, paramTestData1);

                if (paramTestData2 == null)
                {
                    return false;
                }

                if (!ValuesMatch(paramTestData2.Value, paramTestData1.Value))
                {
                    return false;
                }
            }

            return true;
        }

        public Boolean ValuesMatch(Object value1, Object value2)
        {
            if (value1 != null)
            {
                // Relies on value1's Equals override, so boxed values of different types differ:
                // an int 1 and a long 1 do not match.
                return value1.Equals(value2);
            }

            return value2 == null;
        }

        public AutomationTestCaseSet Clone(AutomationTestCaseSet testCaseSet)
        {
            if (testCaseSet == null)
            {
                throw new ArgumentNullException(nameof(testCaseSet));
            }

            // The round trip yields a copy that is independent of the original set.
            var json = mSerializerService.Serialize(testCaseSet);
            var clone = mSerializerService.Deserialize<AutomationTestCaseSet>(json);

            // Each case's Type and Value are rebuilt from TypeName and ValueText after the round
            // trip; a null deserialization result is returned as null.
            clone?.TestCases.ForEach(this.ResolveValues);

            return clone;
        }

        public Exception GetAutomationInnerException(Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            // Only one level is unwrapped, and only for AutomationException; any other exception
            // is returned unchanged.
            if (exception is AutomationException && exception.InnerException != null)
            {
                return exception.InnerException;
            }

            return exception;
        }

        private ParamTestData GetMatchingParamTestData(BaseTestData testData, ParamTestData paramTestData)
        {
            // Matches by exact, case-sensitive name, and only among input parameters.
            return testData.ParamTestDataEntries.FirstOrDefault(p => p.Name == paramTestData.Name && p.IsIn);
        }

        private void SetValueText(ParamTestData paramTestData)
        {
            // A null value gives null text rather than a serialized null.
            paramTestData.ValueText = paramTestData.Value == null ? null : mSerializerService.Serialize(paramTestData.Value, SerializationType.None);
        }

        private void SetValue(ParamTestData paramTestData)
        {
            // Type is overwritten on every call. When it cannot be resolved it becomes null, the
            // failure is logged and Value is left untouched.
            paramTestData.Type = mTypeResolutionService.GetType(paramTestData.TypeName, false);

            if (paramTestData.Type == null)
            {
                mLogger.LogError<TestDataHelper>(StudioLoggerConsts.UNIT_TESTS, "Unable to resolve param type: " + paramTestData.TypeName);
                return;
            }

            if(String.IsNullOrEmpty(paramTestData.ValueText))
            {
                // Empty text means the text itself for String parameters and null for every other
                // type.
                paramTestData.Value = paramTestData.Type == typeof(String) ? paramTestData.ValueText : null;
                return;
            }

            try
            {
               // Only JSON serialization errors are caught and logged, which leaves the previous
               // Value in place; other exceptions reach the caller.
               paramTestData.Value = mSerializerService.Deserialize(paramTestData.ValueText, paramTestData.Type);
            }
            catch (JsonSerializationException)
            {
                mLogger.LogError<TestDataHelper>(StudioLoggerConsts.UNIT_TESTS, $"Unable to serialize value '{paramTestData}' for param type: {paramTestData.TypeName}");
            }
        }
    }
}
