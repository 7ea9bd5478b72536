using System.Diagnostics.CodeAnalysis;
using CommandLine;

namespace Torrovio.Tester
{
    /// <summary>
    /// Options used with the tester command.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class TesterOptions
    {
        /// <summary>
        /// The deployment package whose tests are run.
        /// </summary>
        [Option('p', "package", Required = true, HelpText = "Full path to deployment package file.")]
        public string PackagePath { get; set; }

        /// <summary>
        /// When empty, the reporter picks the file the results are written to.
        /// </summary>
        [Option('o', "outputFile", Required = false, HelpText = "File to write the test results to.")]
        public string OutputFile { get; set; }

        [Option('s', "startup", Required = false, HelpText = "Name of an automation to run before the tests.")]
        public string StartupAutomation { get; set; }

        /// <summary>
        /// An automation name, or 'AutomationName.TestCaseName' for one test case. When empty, all tests run.
        /// </summary>
        [Option('t', "test", Required = false, HelpText = "Run only the tests of this automation ('AutomationName' or 'AutomationName.TestCaseName').")]
        public string TestAutomation { get; set; }

        [Option('e', "environment", Required = false, HelpText = "Name of the environment to run the tests under.")]
        public string Environment { get; set; }
    }
}
