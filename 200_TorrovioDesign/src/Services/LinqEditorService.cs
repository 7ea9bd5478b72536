/*
 * Opens the LINQ editor window as a modal dialog and returns the string it produces; as a
 * transient service, a new instance is created for each request.
 */
using RaltaRix;
using RaltaRix.Automation.Design.Debugging;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.UI.Windows;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.Services
{
    [Service(typeof(ILinqEditorService), ServiceType.Transient, SupportedContainers.DevStudio)]
    public class LinqEditorService : ILinqEditorService
    {
        private readonly IDialogService mDialogService;

        public LinqEditorService(IDialogService dialogService)
        {
            mDialogService = dialogService;
        }

        public string ShowLinqEditor(LinqMethodInfo methodInfo, ILinqQueryMethodInfo linqQueryMethodInfo)
        {
            // Both method descriptions reach the window packed into one object array, in this
            // order: methodInfo, then linqQueryMethodInfo.
            return mDialogService.ShowDialog<LinqEditorWindow, string>((object)new object[] {methodInfo, linqQueryMethodInfo});
        }
    }
}
