/*
 * Exposes IConnectableHostHelperService's scope check through the RaltaRix
 * IConnectableHostHelperBridgeService contract, forwarding each call unchanged.
 */
using System.ComponentModel;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Core.ComponentServices
{
    /// <summary>
    /// Registered as transient in the design and runtime containers, so each resolution gets a new
    /// bridge around the injected helper service.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(Torrovio.RaltaRix.Services.IConnectableHostHelperBridgeService), Torrovio.RaltaRix.ServiceType.Transient, Torrovio.RaltaRix.SupportedContainers.Design | Torrovio.RaltaRix.SupportedContainers.Runtime)]
    public class ConnectableHostHelperBridgeService : Torrovio.RaltaRix.Services.IConnectableHostHelperBridgeService
    {
        private readonly IConnectableHostHelperService mConnectableHostHelperService;
        public ConnectableHostHelperBridgeService(IConnectableHostHelperService connectableHostHelperService)
        {
            mConnectableHostHelperService = connectableHostHelperService;
        }

        /// <summary>
        /// The component and automation id pass through unchanged, and the helper's answer is
        /// returned as is.
        /// </summary>
        public bool IsInScope(IComponent component, string automationId)
        {
            return mConnectableHostHelperService.IsInScope(component, automationId);
        }
    }
}
