/*
 * A view model that relies on the legacy-tab behaviour of its base class and supplies only the
 * wrapper type and tab model type to use. Construction either takes no arguments or passes the
 * event aggregator, loader service and tab factory straight to the base.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torrovio.RaltaRix;
using Torrovio.Applications.Design.Models;
using Torrovio.Applications.Design.Services;
using Torrovio.Studio.Shared;
using Torrovio.Xray.Design.AdapterDesignerTab;

namespace Torrovio.Applications.Design.ViewModels
{
    [Service(typeof(XrayViewModel), ServiceType.Prototype, SupportedContainers.Design)]
    public class XrayViewModel : BaseLegacyTabViewModel
    {
        [ExcludeFromCodeCoverage]
        public XrayViewModel()
        {
        }

        public XrayViewModel(IEventAggregator eventAggregator, ILegacyAdapterDesignerLoaderService legacyAdapterDesignerLoaderService,
            ILegacyTabFactory legacyTabFactory)
            : base(eventAggregator, legacyAdapterDesignerLoaderService, legacyTabFactory)
        { 
        }

        protected internal override Type TabType
        {
            get
            {
                return typeof(WpfTabWrapper);
            }
        }

        protected internal override Type TabModelType
        {
            get
            {
                // The model type paired with the wrapper type above.
                return typeof(XrayTab);
            }
        }
    }
}
