namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Interface for RASL Test Result Monitor
/// </summary>
public interface ITestResultMonitor
{
    /// <summary>
    /// Event that is triggered when test completion is detected
    /// </summary>
    event EventHandler TestCompleted;

    /// <summary>
    /// Signal test done
    /// </summary>
    void TestDone();

    /// <summary>
    /// Waits for the test completion event
    /// </summary>
    void WaitOnTest();

    /// <summary>
    /// Resets the signal so that the next wait will wait for a new event
    /// </summary>
    void Reset();
}
