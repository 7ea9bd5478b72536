/*
 * Declares test modes and statuses and a service that stores the current status with an optional
 * mode and reads them back.
 */
namespace Torrovio.RaltaRix.Services
{
    public enum TestMode
    {
        None,
        EntryPoint,
        WaitForEvents
    }

    /// <summary>
    /// NotTesting has value zero, so it is the default for an unset TestStatus.
    /// </summary>
    public enum TestStatus
    {
        NotTesting,
        Testing,
        Succeeded,
        Failed,
        // Unit testing is running (UnitTestHelper then also loads the adapters automations depend on).
        UnitTestActive
    }

    public interface ITestStatusService
    {
        /// <summary>
        /// The testMode argument defaults to None when it is omitted.
        /// </summary>
        void SetStatus(TestStatus status, TestMode testMode = TestMode.None);
        TestStatus GetStatus();
        TestStatus GetStatus(out TestMode testMode);
    }
}
