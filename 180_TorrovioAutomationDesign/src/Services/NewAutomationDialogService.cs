/*
 * Opens the new automation window prefilled with a name, target directory and scoped flag, and
 * returns the model the window gives back.
 */
using System;
using Torrovio.Automation.Design.UI.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Automation.Design.Services
{
    [Service(typeof(INewAutomationDialogService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class NewAutomationDialogService : INewAutomationDialogService
    {
        private readonly IDialogService mDialogService;
        
        public NewAutomationDialogService(IDialogService dialogService)
        {
            mDialogService = dialogService;
        }

        public NewFileModel PromptForNewAutomation(string targetName, string directory, bool scoped)
        {
            // Only the directory is required; a null or blank targetName is passed through to the
            // window as it is.
            if (string.IsNullOrWhiteSpace(directory))
            {
                throw new ArgumentNullException(nameof(directory));
            }

            var model = new NewFileModel() { Name = targetName, Path = directory, Scoped = scoped };

            // The window's result is returned as is.
            return mDialogService.ShowDialog<NewAutomationWindow, NewFileModel>(model);
        }
    }
}
