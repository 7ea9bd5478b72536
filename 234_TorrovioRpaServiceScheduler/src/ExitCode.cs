namespace Torrovio.RpaService.Scheduler
{
    /// <summary>
    /// Exit codes of the RPA Service Scheduler when it stops before scheduling (0 otherwise).
    /// </summary>
    public enum ExitCode
    {
        ParseCommandLineException = 1,
        RuntimeModeError = 2
    }
}
