/*
 * Opens the script query window through the dialog service and returns one field of its result.
 * Passing true returns the path, and passing false returns the code. A null result gives null to
 * the caller.
 */
namespace Torrovio.AI.Design.Services
{
    using Torrovio.AI.Design.Models;
    using Torrovio.AI.Design.UI.Windows;
    using Torrovio.Core.Shared.Services;
    using Torrovio.Design.Services;
    using Torrovio.RaltaRix;

    [Service(typeof(IAIQueryUIService), ServiceType.Singleton, SupportedContainers.StudioCommand)]
    public class AIQueryUIService : IAIQueryUIService
    {
        private readonly IDialogService mDialogService;

        public AIQueryUIService(IDialogService dialogService)
        {
            mDialogService = dialogService;
        }

        public string ShowScriptGenerationDialog()
        {
            // The true argument goes to the window. Only the Path of the result is read here, and
            // Code is ignored.
            AIScriptResult scriptResult = mDialogService.ShowDialog<AIScriptQueryWindow, AIScriptResult>(true);
            return scriptResult?.Path;
        }

        public string ShowScriptEditDialog()
        {
            AIScriptResult scriptResult = mDialogService.ShowDialog<AIScriptQueryWindow, AIScriptResult>(false);
            return scriptResult?.Code;
        }
    }
}
