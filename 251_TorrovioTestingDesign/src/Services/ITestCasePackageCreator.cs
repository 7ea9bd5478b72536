namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Provides a way to create a test case package.
    /// </summary>
    public interface ITestCasePackageCreator
    {
        /// <summary>
        /// Creates a test case package based on the data in an existing archive.
        /// </summary>
        /// <param name="outputDirectory">The directory to store the test case package.</param>
        /// <param name="packageName">The name of the package (with the extension).</param>
        /// <returns>True if the test case package is successfully created, otherwise False.</returns>
        bool CreateTestCasePackage(string outputDirectory, string packageName);
    }
}
