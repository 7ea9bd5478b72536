/*
 * Shows EventsSelectionEditorWindow for a selection model and returns the chosen event names, or
 * the model's existing selection when the dialog yields nothing or is not confirmed with OK.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Adapters.Design.Models;
using RaltaRix.Adapters.Design.Service;
using Torrovio.Applications.Design.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Applications.Design.UI.Windows;

namespace Torrovio.Applications.Design.Services
{
    [Service(typeof(IEventsSelectionWindowService), ServiceType = ServiceType.Global, SupportedContainers = SupportedContainers.Designer | SupportedContainers.Studio)]
    public class EventsSelectionWindowService : IEventsSelectionWindowService
    {
        #region Members ....................................

        private readonly IDialogService mDialogService;

        #endregion

        #region Constructor ................................

        public EventsSelectionWindowService(IDialogService dialogService)
        {
            this.mDialogService = dialogService;
        }

        #endregion

        #region IEventsSelectionWindowService Members ......

        public IEnumerable<string> ShowWindow(EventsSelectionConfigModel configModel)
        {
            if (configModel == null)
            {
                throw new ArgumentNullException(nameof(configModel));
            }

            // The config model itself is the dialog parameter, so the window works from the same
            // object whose SelectedEvents serves as the fallback below.
            var result = this.mDialogService.ShowDialog<EventsSelectionEditorWindow, EventsSelectionResult>(configModel);

            // Both a null result and any DialogResult other than OK, such as Cancel, keep the
            // previous selection.
            if (result == null || result.Result != System.Windows.Forms.DialogResult.OK)
            {
                return configModel.SelectedEvents;
            }

            return result.SelectedEvents;
        }

        #endregion
    }
}
