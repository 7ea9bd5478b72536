/*
 * Routes incoming remoting messages aimed at components that live in a context process to that
 * process. ShouldRedirect applies a chain of cheap tests, then asks IContextHelperService for the
 * context of the component's parent. Redirect repeats that lookup and forwards the raw message
 * text over the context's client channel, returning the reply text. Redirect expects
 * ShouldRedirect to have returned true for the same message.
 */
using System;
using Torrovio.Shared.Remoting.Client;
using Torrovio.Shared.Remoting.Messages;
using Torrovio.Shared.Remoting.Server;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using RaltaRix.Design;
using Torrovio.Runtime.Core.Services;

namespace Torrovio.Citrix.Services
{
    [Service(typeof(IRedirectionService), ServiceType.Transient, SupportedContainers.Default)]
    public class RedirectionService : IRedirectionService
    {
        private readonly IContextHelperService mContextService;
        private readonly IContextClientDictionary mContextClientDictionary;
        private readonly IRuntime mRuntime;

        public RedirectionService(IContextHelperService contextService, IContextClientDictionary contextClientDictionary, IRuntime runtime)
        {
            mContextService = contextService;
            mContextClientDictionary = contextClientDictionary;
            mRuntime = runtime;
        }

        public bool ShouldRedirect(IProxyMessage proxyMessage)
        {
            if (proxyMessage is null)
            {
                throw new ArgumentNullException(nameof(proxyMessage));
            }

            // A context process handles every call itself; only the main process forwards.
            if (!string.IsNullOrEmpty(mRuntime.ContextId))
            {
                // only redirect calls that are not in this process
                return false;
            }

            // Service proxy names carry the remote service prefix and are always served by the
            // local server, so they are never forwarded.
            if (proxyMessage.RemoteId.StartsWith(CitrixConsts.REMOTE_SERVICE_PREFIX, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Numeric ids such as "42" name registered objects, so only non-numeric ids are parsed
            // as component identities below.
            if (int.TryParse(proxyMessage.RemoteId, out int id))
            {
                // the remote id is an object not a component id
                return false;
            }

            var componentId = new ComponentIdentity(proxyMessage.RemoteId);
            var parentId = componentId.ParentId;
            // The context is looked up for the parent component, so every child of a component
            // placed in a context follows its parent there.
            var contextId = mContextService.GetContextId(parentId.ToString());

            if (string.IsNullOrEmpty(contextId))
            {
                return false;
            }

            return true;
        }

        public string Redirect(IProxyMessage proxyMessage, string messageData)
        {
            if (proxyMessage is null)
            {
                throw new ArgumentNullException(nameof(proxyMessage));
            }

            if (string.IsNullOrEmpty( messageData))
            {
                throw new ArgumentNullException(nameof(messageData));
            }

            var componentId = new ComponentIdentity(proxyMessage.RemoteId);
            var parentId = componentId.ParentId;
            var contextId = mContextService.GetContextId(parentId.ToString());

            var remotingClient = mContextClientDictionary.GetClient(contextId.ToString());

            if (remotingClient == null)
            {
                throw new ApplicationException($"Unable to get client for ContextID: '{contextId}'");
            }

            // The message text is sent unchanged, and the reply text from Send becomes the result
            // of the redirected call.
            return remotingClient.Channel.Send(messageData);
        }
    }
}
