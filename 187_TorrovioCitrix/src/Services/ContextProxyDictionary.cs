/*
 * Resolves a remote proxy for a component. It finds the Citrix context that owns the component,
 * gets the cached remoting client for that context from the client dictionary, and asks the client
 * for a proxy to the component id. An empty component identity throws; every other failure is
 * logged and returns null.
 */
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared;

using ProxyObject = Torrovio.Shared.Remoting.Common.IProxyObject;

namespace Torrovio.Citrix.Services
{
    [Service(typeof(IContextProxyDictionary), ServiceType.Singleton, SupportedContainers.Application)]
    public class ContextProxyDictionary : IContextProxyDictionary
    {
        private readonly IContextHelperService mContextService;
        private readonly IRuntime mRuntime;
        private readonly IContextClientDictionary mContextClientDictionary;
        private readonly ILogger mLogger;

        public ContextProxyDictionary(IContextHelperService contextService,
                                      IRuntime runtime,
                                      IContextClientDictionary contextClientDictionary,
                                      ILogger logger)
        {
            this.mContextService = contextService;
            this.mRuntime = runtime;
            this.mContextClientDictionary = contextClientDictionary;
            this.mLogger = logger;
        }

        /// <summary>
        /// The context is found through the component's ParentId, not the component's own id.
        /// Without a runtime ContextId, the looked-up context name is used directly as the server
        /// name.
        /// </summary>
        public ProxyObject GetProxy(ComponentIdentity compId)
        {
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new System.ArgumentNullException(nameof(compId));
            }

            var contextName = this.mContextService.GetContextId(compId.ParentId.ToString());

            // If mRuntime.ContextId is not null then this must be a remote/citrix runtime so use the default context.
            var citrixContextName = string.IsNullOrEmpty(this.mRuntime.ContextId) ? contextName : CitrixConsts.DEFAULT_CONTEXT_NAME;
            // Null means connecting to this context failed. Failures are not cached, so the next
            // call tries to connect again.
            var client = this.mContextClientDictionary.GetClient(citrixContextName);
            if (client == null)
            {
                this.mLogger.LogError<ContextProxyDictionary>(RuntimeLoggerConsts.CITRIX, $"Unable to get client connection to remote context: '{citrixContextName}' for CompId: {compId}");
                return null;
            }

            // The proxy is requested by the full component id string.
            if (!client.TryCreateProxy(compId.ToString(), out ProxyObject proxy))
            {
                this.mLogger.LogError<ContextProxyDictionary>(RuntimeLoggerConsts.CITRIX, $"Unable to get proxy for CompId: {compId}");
                return null;
            }

            this.mLogger.LogDebug<ContextProxyDictionary>(RuntimeLoggerConsts.CITRIX, $"Created proxy to CompId: {compId}");
            return proxy;
        }
    }
}
