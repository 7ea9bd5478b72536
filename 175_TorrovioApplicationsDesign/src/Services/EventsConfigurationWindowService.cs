/*
 * Shows EventsConfigurationWindow for an adapter and turns its result into a map from control type
 * to event settings. A missing or unconfirmed result leaves the caller's map as it was, while an
 * accepted one replaces it with a newly built map.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Adapters.Design.Models;
using RaltaRix.Adapters.Design.Service;
using Torrovio.Applications.Design.UI.Windows;
using Torrovio.RaltaRix;
using Torrovio.Core.Shared.Services;

namespace Torrovio.Applications.Design.Services
{
    [Service(typeof(IEventsConfigurationWindowService), ServiceType = ServiceType.Global, SupportedContainers = SupportedContainers.Designer | SupportedContainers.Studio)]
    public class EventsConfigurationWindowService : IEventsConfigurationWindowService
    {
        #region Members ....................................

        private readonly IDialogService mDialogService;

        #endregion

        #region Constructor ................................

        public EventsConfigurationWindowService(IDialogService dialogService)
        {
            this.mDialogService = dialogService;
        }

        #endregion

        #region IEventsConfigurationWindowService Members ..

        public Dictionary<Type, string[]> ShowWindow(
                string adapterName,
                Dictionary<Type, string[]> controlEventsDictionary,
                bool isFromAdapter,
                Dictionary<Type, string[]> adapterEventsDictionary)
        {
            if (adapterName == null)
            {
                throw new ArgumentNullException(nameof(adapterName));
            }

            if (controlEventsDictionary == null)
            {
                throw new ArgumentNullException(nameof(controlEventsDictionary));
            }

            if (adapterEventsDictionary == null)
            {
                throw new ArgumentNullException(nameof(adapterEventsDictionary));
            }

            // The four values travel to the dialog as one positional object array, so their order
            // here is the order the window receives them in.
            var parameter = new object[] { adapterName, controlEventsDictionary, isFromAdapter, adapterEventsDictionary };
            var result = this.mDialogService.ShowDialog<EventsConfigurationWindow, EventsConfigurationResult>(parameter);

            if (result == null || result.Result != System.Windows.Forms.DialogResult.OK)
            {
                // The caller's own dictionary instance is returned unchanged, not a copy.
                return controlEventsDictionary;
            }

            // Each entry becomes a two-element array: index 0 holds the events-before text and
            // index 1 the events-after text, with null kept where a side is missing. A ControlType
            // that appears twice in the result makes Dictionary.Add throw ArgumentException.
            var dictionary = new Dictionary<Type, string[]>();
            foreach (var eventConfig in result.EventsConfig)
            {
                dictionary.Add(
                    eventConfig.ControlType,
                    new string[] { eventConfig.EventsBefore?.ToString(), eventConfig.EventsAfter?.ToString() });
            }

            return dictionary;
        }

        #endregion
    }
}
