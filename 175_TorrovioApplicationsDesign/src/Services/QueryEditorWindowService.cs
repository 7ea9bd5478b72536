/*
 * Opens the query editor dialog for a MatchControl. When the returned query differs from the
 * current one, the change is reported to the designer's IComponentChangeService and then assigned
 * to the control. The dialog's result is returned either way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using Torrovio.Applications.Design.UI.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Applications.Design.Services
{
    /// <summary>
    /// Service to invoke a query editor
    /// </summary>
    [Service(typeof(IQueryEditorWindowService), ServiceType.UI, SupportedContainers.WPFDesigner | SupportedContainers.Studio)]
    public class QueryEditorWindowService : IQueryEditorWindowService
    {
        private readonly IDialogService mDialogService;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dialogService">An implementation of <see cref="IDialogService"/></param>
        public QueryEditorWindowService(IDialogService dialogService)
        {
            mDialogService = dialogService;
        }
        /// <inheritdoc/>
        public string ShowQueryEditor(MatchControl matchControl)
        {
            if (matchControl == null)
            {
                throw new ArgumentNullException(nameof(matchControl));
            }

            var initialData = matchControl.Query;
            // The control is passed to the dialog, together with a Topmost option set to true.
            var newQuery = mDialogService.ShowDialog<QueryEditorWindow, string>(matchControl, new Dictionary<string, object> { { "Topmost", true } });
            
            // String inequality compares values. A null result that differs from the original
            // query also counts as a change.
            if (initialData != newQuery)
            {
                var propertyDescriptorCollection = TypeDescriptor.GetProperties(matchControl);
                var queryPropertyDescriptor = propertyDescriptorCollection["Query"];
                // The control must be sited, since the change service is taken from its Site.
                var service = matchControl.Site.GetService<IComponentChangeService>(true);

                // The change is reported with the old and new values before Query is actually
                // assigned.
                service.OnComponentChanged(matchControl, queryPropertyDescriptor, initialData, newQuery);

                matchControl.Query = newQuery;
            }

            return newQuery;
        }
    }
}
