using System;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Text.Design;
using Torrovio.Applications.Design.Services;
using Torrovio.Applications.Design.ViewModels;
using Torrovio.Applications.Text.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.Applications.Text.Design.ViewModels
{
    /// <summary>
    /// This view-model contains the logic for the session tab control
    /// </summary>
    [Service(typeof(SessionViewModel), ServiceType.AssemblyService,
        SupportedContainers.TorrovioStudio)]
    public class SessionViewModel : BaseLegacyTabViewModel
    {
        /// <summary>
        /// A parameterless constructor for the view model.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public SessionViewModel()
        {
        }

        /// <summary>
        /// Constructor for SessionViewModel.
        /// </summary>
        public SessionViewModel(IEventAggregator eventAggregator,
            ILegacyAdapterDesignerLoaderService legacyAdapterDesignerLoaderService,
            ILegacyTabFactory legacyTabFactory)
            : base(eventAggregator, legacyAdapterDesignerLoaderService, legacyTabFactory)
        {
        }

        /// <summary>
        /// TabType is the type of tab control <para/>
        /// using TextDesignerTab
        /// </summary>
        protected internal override Type TabType => typeof(TextDesignerTab);

        /// <summary>
        /// TabModelType is the type of tab model <para/>
        /// using SessionTab
        /// </summary>
        protected internal override Type TabModelType => typeof(SessionTab);
    }
}
