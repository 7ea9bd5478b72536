using System.Drawing;

using Torrovio.RASL.Design.Recording.Models;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Gives the highlight and text colors of a step's technology, as the autopilot options set them
/// (a step of no known technology is shown in the Windows colors).
/// </summary>
[Service(typeof(IStepHighlightColorService), ServiceType.Singleton, SupportedContainers.Studio)]
public class StepHighlightColorService : IStepHighlightColorService
{
    private readonly IAutopilotConfigurationService mAutopilotConfigurationService;

    public StepHighlightColorService(IAutopilotConfigurationService autopilotConfigurationService)
    {
        mAutopilotConfigurationService = autopilotConfigurationService;
    }

    public Color GetHighlightColor(TechnologyType? technologyType) => technologyType switch
    {
        TechnologyType.Web => mAutopilotConfigurationService.WebApplicationHighlightColor,
        TechnologyType.Text => mAutopilotConfigurationService.TextApplicationHighlightColor,
        _ => mAutopilotConfigurationService.WindowsApplicationHighlightColor
    };

    public Color GetTextColor(TechnologyType? technologyType) => technologyType switch
    {
        TechnologyType.Web => mAutopilotConfigurationService.WebApplicationTextColor,
        TechnologyType.Text => mAutopilotConfigurationService.TextApplicationTextColor,
        _ => mAutopilotConfigurationService.WindowsApplicationTextColor
    };
}
