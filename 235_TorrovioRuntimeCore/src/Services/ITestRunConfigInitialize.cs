/*
 * Contract through which a TestRunConfig is handed in for initialization.
 */
namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// Defines a method for initializing the TestRunConfig information.
    /// </summary>
    public interface ITestRunConfigInitialize
    {
        void Initialize(TestRunConfig configuration);
    }
}
