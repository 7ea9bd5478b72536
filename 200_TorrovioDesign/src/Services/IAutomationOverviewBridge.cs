/*
 * Declares one call that opens an overview for an automation, with a flag named for closing it
 * when the designer closes.
 */
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IAutomationOverviewBridge
{
    void OpenAutomationOverview(ComponentIdentity automationId, bool closeOnDesignerClosed);
}
