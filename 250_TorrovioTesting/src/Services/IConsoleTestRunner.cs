namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Runs the tests of a deployment package from a console.
    /// </summary>
    public interface IConsoleTestRunner
    {
        /// <summary>
        /// Loads the package, starts its runtime and runs its tests.
        /// </summary>
        /// <param name="packageFile">The package file.</param>
        /// <param name="startupAutomationName">An automation run before the tests, or null.</param>
        /// <param name="individualTestName">One test to run ('Automation' or 'Automation.TestCase'), or null for all.</param>
        /// <param name="environment">The environment to run under, or null for the default one.</param>
        /// <returns>The test run, or null when the package has no tests.</returns>
        Models.ProjectTestRun RunTests(string packageFile, string startupAutomationName, string individualTestName, string environment);
    }
}
