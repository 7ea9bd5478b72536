/*
 * Exposes an automated application's process, top window, timeout and info provider, with calls to
 * wait for its window and keep it running.
 */
namespace RaltaRix.Adapters;

public interface IAutopilotAdapter
{
    IAutopilotInfoProvider AutopilotInfoProvider
    {
        get;
        set;
    }

    nint TopWindowHandle
    {
        get;
    }

    int PlaceholderTimeout
    {
        get;
    }

    int ProcessId
    {
        get;
    }

    bool IsCreatedByAutopilot
    {
        get;
        set;
    }

    bool WaitForTopWindow();

    bool AssureIsRunning();
}
