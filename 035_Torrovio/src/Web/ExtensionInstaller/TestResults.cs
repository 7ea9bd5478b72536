using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Torrovio.Web.ExtensionInstaller
{
    public enum TestResult
    {
        [Description("Browser Version Supported")]BrowserVersionSupported,
        [Description("Valid Messaging Host registry key")]MessagingHostRegistryKey,
        [Description("Valid Messaging Host manifest file")]MessagingHostManifestFile,
        [Description("Valid Messaging Host executable")]MessagingHost,
        [Description("Valid Extension Key")]ExtensionKey,
        [Description("Valid Extension File")]ExtensionFile,
        [Description("Valid Extension Id")]ExtensionId,
        [Description("Single Extension found")]SingleExtensionFound,
        [Description("Chrome Flash option enabled")]ChromeFlashOptionEnabled,
        [Description("WebStore is only Torrovio Extension")]NoNonWebstoreExtensions
    }

    public class TestResultsHelper
    {
        const string MISSING_ENTRY_DISCLAIMER =
            "WARNING: Only one of the two messaging host registry entries, (Wow6432Node and Base64\\Browser" +
            "Type\\NativeMessagingHosts), was found for the browser. \n" +
            "Automation of the browser may still work, but it is advised to re-install extension and " +
            "messaginghost for added assurance.";

        private Dictionary<TestResult, bool> mTestResults = new Dictionary<TestResult, bool>();

        public bool DisplayDisclaimer { get; set; } = false;

        public void UpdateResult(TestResult testResult, bool passOrFail)
        {
            mTestResults[testResult] = passOrFail;
        }

        public void ShowTestResults()
        {
            foreach (KeyValuePair<TestResult, bool> pair in mTestResults)
            {
                string enumString = GetDescription(pair.Key);
                Console.WriteLine(enumString.PadRight(50, '.') + (pair.Value ? "Pass" : "Fail"));
            }

            if (DisplayDisclaimer)
            {
                Console.WriteLine();
                Console.WriteLine(MISSING_ENTRY_DISCLAIMER + ")");
            }
        }

        public void UpdateExtensionResults(int count, bool idMatches, bool correctLocation)
        {
            if (!mTestResults.ContainsKey(TestResult.ExtensionId))
            {
                UpdateResult(TestResult.ExtensionId, false);
            }
            
            if (!mTestResults.ContainsKey(TestResult.ExtensionFile))
            {
                UpdateResult(TestResult.ExtensionFile, false);
            }
            
            if (idMatches)
            {
                UpdateResult(TestResult.ExtensionId, true);
                UpdateResult(TestResult.ExtensionFile, correctLocation);
            }
            
            UpdateResult(TestResult.SingleExtensionFound, count == 1);
        }


        private string GetDescription(TestResult value)
        {
            FieldInfo fieldInfo = value.GetType().GetField(value.ToString());
            object[] attributes = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Any())
            {
                return (attributes.First() as DescriptionAttribute).Description;
            }             

            return value.ToString();
        }
    }
}
