/*
 * Opens a log file in its associated application, with subclasses supplying only the path through
 * GetLogPath. Execute shows an indicator naming the path, starts the file with UseShellExecute so
 * the shell picks the handler, and reports success. Any exception is logged and reported to the
 * user instead of propagating, and the indicator is cleared in every case.
 */
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.OpenClose.OpenLogs
{
    public abstract class BaseOpenLogCapability : BaseCapability
    {
        private IProcessService mProcessService;

        protected BaseOpenLogCapability(IDIProvider diProvider)
            : base(diProvider)
        { }

        protected IProcessService ProcessService => mProcessService ?? (mProcessService = DIProvider.GetInstance<IProcessService>());

        public override void Execute()
        {
            // Computed outside the try, so an exception from GetLogPath is not caught or reported
            // here.
            string logPath = GetLogPath();

            try
            {
                AutopilotController.ShowIndicator($"Opening file: '{logPath}'");
                // UseShellExecute lets a non-executable path such as a log file open through its
                // file association.
                ProcessService.StartProcess(logPath, string.Empty, new ProcessStartInformation { UseShellExecute = true });
                AutopilotController.AddResponse($"Opened log file: '{logPath}'");
            }
            catch (System.Exception ex)
            {
                Logger.LogError<OpenLogsCapability>(StudioLoggerConsts.AUTOPILOT, ex, $"Failed to open log file '{logPath}'.");
                AutopilotController.AddResponse($"Failed to open log file '{logPath}'. Please try again.");
            }
            finally
            {
                AutopilotController.ClearIndicator();
            }
        }

        protected abstract string GetLogPath();
    }
}
