/*
 * Keeps the latest test status and test mode in two fields that SetStatus overwrites together.
 * Until the first call, both read as their enums' default values.
 */
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Design.Services;

[Service(typeof(ITestStatusService))]
public class TestStatusService : ITestStatusService
{
    private TestStatus mCurrentStatus;
    private TestMode mTestMode;

    /// <summary>
    /// Calling without a mode resets the stored mode to None.
    /// </summary>
    public void SetStatus(TestStatus status, TestMode testMode = TestMode.None)
    {
        mCurrentStatus = status;
        mTestMode = testMode;
    }

    public TestStatus GetStatus()
    {
        return mCurrentStatus;
    }

    public TestStatus GetStatus(out TestMode testMode)
    {
        testMode = mTestMode;
        return mCurrentStatus;
    }
}
