/*
 * A single UI call that shows the automation designer's summary view.
 */
namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Handles UI interactions with AutomationDesigner.
/// </summary>
public interface IAutomationDesignerUIService
{
    void ShowSummaryView();
}
