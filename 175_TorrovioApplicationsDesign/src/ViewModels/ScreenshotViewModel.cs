/*
 * Defines the screenshot tab view model, which pairs the legacy ScreenShotDebuggerTab with the
 * ScreenshotTab model and leaves construction to the base class.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.Adapters.Design.Tabs;
using Torrovio.Applications.Design.Models;
using Torrovio.Applications.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.Applications.Design.ViewModels
{
    /// <summary>
    /// Registered as a tab service for the consolidated section designer container.
    /// </summary>
    [Service( typeof( ScreenshotViewModel ), ServiceType.Tab,
              SupportedContainers.ConsolidatedSectionDesigner )]
    public class ScreenshotViewModel : BaseLegacyTabViewModel
    {
        [ExcludeFromCodeCoverage]
        public ScreenshotViewModel()
        {
        }

        /// <summary>
        /// Passes all three dependencies unchanged to the base constructor, because this class
        /// keeps no state of its own.
        /// </summary>
        public ScreenshotViewModel( IEventAggregator eventAggregator,
                                    ILegacyAdapterDesignerLoaderService legacyAdapterDesignerLoaderService,
                                    ILegacyTabFactory legacyTabFactory )
            : base( eventAggregator, legacyAdapterDesignerLoaderService, legacyTabFactory )
        {
        }

        /// <summary>
        /// These two type overrides are this class's only members besides its constructors.
        /// </summary>
        protected internal override Type TabType => typeof( ScreenShotDebuggerTab );
        protected internal override Type TabModelType => typeof( ScreenshotTab );
    }
}
