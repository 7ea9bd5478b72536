/*
 * Registers a singleton view model for the web-controls tab on the shared legacy tab base. The tab
 * type is not fixed: it is looked up through the design component's site and asked for the
 * WebControls tab kind. The model type is fixed as WebTab.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Torrovio.RaltaRix;
using RaltaRix.Adapters.Design;
using Torrovio.Applications.Design.Models;
using Torrovio.Applications.Design.Services;
using Torrovio.Studio.Shared;
using ServiceProviderExtension = RaltaRix.Utils.Extensions.ServiceProviderExtension;

namespace Torrovio.Applications.Design.ViewModels
{
    [Service(typeof (WebControlsViewModel), ServiceType.Singleton, SupportedContainers.Instance)]
    public class WebControlsViewModel : BaseLegacyTabViewModel
    {
	    [ExcludeFromCodeCoverage]
        public WebControlsViewModel()
        {
        }

        public WebControlsViewModel(IEventAggregator eventAggregator, ILegacyAdapterDesignerLoaderService legacyAdapterDesignerLoaderService, ILegacyTabFactory legacyTabFactory)
			: base(eventAggregator, legacyAdapterDesignerLoaderService, legacyTabFactory)
		{
		}
        
        protected internal override Type TabType 
        {
            // The tab type is resolved again on every read, because nothing caches the result.
            get 
            {
                // DesignComponent must be castable to IComponent and must have a site. The result
                // is used without a null check, so the site must supply the designer service
                // whenever TabType is read.
                var dynamicTabAdapterDesigner = ServiceProviderExtension.GetService<IDynamicTabAdapterDesigner>(((IComponent)DesignComponent).Site, false);
                return dynamicTabAdapterDesigner.GetTabType(DynamicDesignerTabType.WebControls);
            }
        }

        protected internal override Type TabModelType
        {
            get { return typeof(WebTab); }
        }
	}
}
