/*
 * Builds an automation's overview model, optionally limited to its events.
 */
using RaltaRix.Design;
using Torrovio.ProjectOverview.Models;

namespace Torrovio.ProjectOverview.Services;

public interface IAutomationOverviewFactory
{
    AutomationOverviewModel Create(ComponentIdentity automationId, bool eventsOnly);
}
