/*
 * Declares the settings of a Citrix design component: connection type, storefront and application
 * name, authentication and password dialog options, ICA adapter and temp folder, project to load,
 * dialog dismissal, and client location.
 */
using System.Collections.Generic;
using RaltaRix.Design;
using Torrovio.RaltaRix.Citrix;

namespace Torrovio.Citrix
{
    public interface ICitrixContext : IDesignComponent
    {
        CitrixConnectionType CitrixConnectionType { get; set; }

        string StorefrontUrl { get; set; }

        bool DebugRemoteRuntime { get; set; }
        
        bool CitrixRunLocal { get; set; }
        
        string CitrixApplicationName { get; set; }
        
        bool ShowCitrixPasswordDialog { get; set; }
        
        bool UsePassthroughAuthentication { get; set; }
        
        IcaAdapterInfo IcaAdapter { get; set; }
        
        string IcaTempFolder { get; set; }

        string ProjectToLoad { get; set; }

        bool DialogDismissalEnabled { get; set; }

        /// <summary>
        /// Has a getter only, so callers change the list's contents rather than replacing the list.
        /// </summary>
        List<DismissalSpecification> DialogDismissals { get; }

        string ClientLocation { get; set; }
    }
}
