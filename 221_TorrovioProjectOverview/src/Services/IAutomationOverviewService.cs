/*
 * Exposes a readable and writable integer filter level.
 */
using Torrovio.ProjectOverview.Models;

namespace Torrovio.ProjectOverview.Services
{
    public interface IAutomationOverviewService
    {
        int FilterLevel { get; set; }
    }
}
