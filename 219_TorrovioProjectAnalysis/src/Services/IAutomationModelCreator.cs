/*
 * Builds an automation model from a file, optionally limited to events.
 */
using Torrovio.Core.Shared;
using Torrovio.ProjectAnalysis.Models;

namespace Torrovio.ProjectAnalysis.Services
{
    public interface IAutomationModelCreator
    {
        AutomationModel GetModelFromFile(FileInformation fileInfo, bool eventsOnly = false);
    }
}
