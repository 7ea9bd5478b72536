using Torrovio.Testing.Models;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Reports the results of a test run.
    /// </summary>
    public interface ITestRunReporter
    {
        /// <summary>
        /// Writes the results of a test run.
        /// </summary>
        /// <param name="projectTestRun">The test run.</param>
        /// <param name="outputFile">The file to write to, or null for the default test result file.</param>
        /// <param name="outputPath">The path of the file written.</param>
        /// <returns>True when the results were written.</returns>
        bool ReportResults(ProjectTestRun projectTestRun, string outputFile, out string outputPath);
    }
}
