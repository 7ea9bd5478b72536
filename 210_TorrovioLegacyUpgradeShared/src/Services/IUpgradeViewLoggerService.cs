/*
 * Event-based channel to the upgrade view: step updates and log lines are raised as separate
 * events.
 */
using Torrovio.Tools.Services;
using System;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public interface IUpgradeViewLoggerService
    {
        event EventHandler<ConsoleLineEventArgs> CurrentStepUpdated;
        event EventHandler<ConsoleLineEventArgs> LineWritten;
        void UpdateCurrentStep(string text);
        void LogToUpgradeView(string text);
    }
}
