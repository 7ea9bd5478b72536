/*
 * Registers a singleton view model that plugs the virtual-controls tab into the shared legacy tab
 * base class. It keeps no state of its own. It supplies fixed tab and tab-model types.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torrovio.RaltaRix;
using Torrovio.Applications.Design.Models;
using Torrovio.Applications.Design.Services;
using Torrovio.Studio.Shared;
using RaltaRix.Adapters.Virtual.Design.Tabs;

namespace Torrovio.Applications.Design.ViewModels
{
    [Service(typeof (VirtualControlsViewModel), ServiceType.Singleton, SupportedContainers.Instance)]
    public class VirtualControlsViewModel : BaseLegacyTabViewModel
    {
	    [ExcludeFromCodeCoverage]
        public VirtualControlsViewModel()
        {
        }

        /// <summary>
        /// Dependencies are passed to the base constructor unchanged, with no further setup.
        /// </summary>
        public VirtualControlsViewModel(IEventAggregator eventAggregator, ILegacyAdapterDesignerLoaderService legacyAdapterDesignerLoaderService, ILegacyTabFactory legacyTabFactory)
			: base(eventAggregator, legacyAdapterDesignerLoaderService, legacyTabFactory)
		{
		}
        
        protected internal override Type TabType 
        {
            // The type is fixed at compile time here, unlike the web-controls view model, which
            // looks its tab type up at runtime.
            get { return typeof (VirtualControlsTab); }
        }

        protected internal override Type TabModelType
        {
            get { return typeof(VirtualTab); }
        }
	}
}
