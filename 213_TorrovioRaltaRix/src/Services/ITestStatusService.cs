namespace Torrovio.RaltaRix.Services
{
    public enum TestMode
    {
        None,
        EntryPoint,
        WaitForEvents
    }

    public enum TestStatus
    {
        NotTesting,
        Testing,
        Succeeded,
        Failed
    }

    public interface ITestStatusService
    {
        void SetStatus(TestStatus status, TestMode testMode = TestMode.None);
        TestStatus GetStatus();
        TestStatus GetStatus(out TestMode testMode);
    }
}
