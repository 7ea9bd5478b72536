/*
 * Creates an AI script for the workspace by showing the script generation dialog. It returns
 * whatever string that dialog produces.
 */
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;


namespace Torrovio.Studio.Plugin.Imports;

/// <summary>
/// Implementation of IWorkspaceItemGenerator for Studio.
/// </summary>
[Service(typeof(IWorkspaceItemGenerator), ServiceType.Singleton, SupportedContainers.Plugin)]
public class WorkspaceItemGenerator : IWorkspaceItemGenerator
{
    private readonly IAIQueryUIService mAIQueryUIService;

    public WorkspaceItemGenerator(IAIQueryUIService aiQueryUIService)
    {
        mAIQueryUIService = aiQueryUIService;
    }
    public string CreateAIScript() => mAIQueryUIService.ShowScriptGenerationDialog();
}
