/*
 * Turns upgrade progress text into events for the upgrade view: step changes and log lines each
 * raise their own event, with the text wrapped in ConsoleLineEventArgs. When nothing is
 * subscribed, the text is silently dropped.
 */
using Torrovio.RaltaRix;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    [Service(typeof(IUpgradeViewLoggerService), ServiceType.Transient, Torrovio.RaltaRix.SupportedContainers.Internal)]
    public class UpgradeViewLoggerService : IUpgradeViewLoggerService
    {
        public event EventHandler<ConsoleLineEventArgs> CurrentStepUpdated;
        public event EventHandler<ConsoleLineEventArgs> LineWritten;

        public void UpdateCurrentStep(string text)
        {
            CurrentStepUpdated?.Invoke(this, new ConsoleLineEventArgs(text));
        }

        public void LogToUpgradeView(string text)
        {
            LineWritten?.Invoke(this, new ConsoleLineEventArgs(text));
        }
    }
}
