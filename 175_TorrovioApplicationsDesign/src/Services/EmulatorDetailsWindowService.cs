/*
 * Opens EmulatorDetailsWindow as a modal dialog on the given ProcessIdentifierModel and returns
 * the model the dialog service hands back.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Adapters.Windows.Models;
using Torrovio.Applications.Design.UI.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services
{
    [Service(typeof(IEmulatorDetailsWindowService), ServiceType = ServiceType.Global, SupportedContainers = SupportedContainers.Designer | SupportedContainers.Studio)]
    public class EmulatorDetailsWindowService : IEmulatorDetailsWindowService
    {
        private readonly IDialogService mDialogService;

        public EmulatorDetailsWindowService(IDialogService dialogService)
        {
            this.mDialogService = dialogService;
        }

        public ProcessIdentifierModel Show(ProcessIdentifierModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // The window receives the model plus an empty parameter dictionary, and the dialog
            // service's return value is passed straight to the caller.
            var newModel = this.mDialogService.ShowDialog<EmulatorDetailsWindow, ProcessIdentifierModel>(model, new Dictionary<string, object>());
            return newModel;
        }
    }
}
