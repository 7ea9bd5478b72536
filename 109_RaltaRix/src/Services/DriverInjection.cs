namespace Torrovio.Interop.Services
{
    /// <summary>
    /// Called when the driver sees a process of a registered name start.
    /// </summary>
    public delegate void ProcessCreatedEventDelegate(string processName, uint processId, uint parentProcessId);

    /// <summary>
    /// What a driver process handler hands the driver for injecting into the processes it watches.
    /// </summary>
    public class DriverInjectionData
    {
    }
}
