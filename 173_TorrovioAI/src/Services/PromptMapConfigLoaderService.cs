/*
 * Supplies the prompt map model from the configuration service, returning null when loading it
 * fails.
 */
using Torrovio.AI.Models;
using Torrovio.Shared;

namespace Torrovio.AI.Services;

/// <summary>
/// This is used by PromptMaps when PromptMapConfig is in app.config
/// </summary>
public class PromptMapConfigLoaderService(IConfigurationService configurationService) : IPromptMapLoaderService
{
    public PromptMapConfigModel GetModel() =>
        configurationService.Load(out PromptMapConfigModel promptMapConfigModel) ? promptMapConfigModel : null;
}
