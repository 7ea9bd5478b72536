using Torrovio.Testing.Models;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Loads the test cases that go with a package.
    /// </summary>
    public interface IPackageTestCaseLoader
    {
        /// <summary>
        /// Loads the test case package stored beside the package, or null when there is none.
        /// </summary>
        TestCasePackage LoadTestCasesForPackage(string packageUri);
    }
}
