/*
 * Decides whether an incoming remoting call must be marshalled, and runs it on the runtime's
 * message loop when it must. InvokeRequired looks up the target object for the message's RemoteId
 * in the server object dictionary. Only targets that implement ISynchronizeInvoke can ask for
 * marshalling. Both Invoke overloads resolve IRuntime at call time and hand the delegate to its
 * MessageLoop.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using Torrovio.Shared.Extensions;
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Messages;
using Torrovio.Shared.Remoting.Services;
using Torrovio.Shared.Remoting.Server;

namespace Torrovio.Citrix.Services
{
    [Service(typeof(IReceiveThreadInvoker), ServiceType.Singleton, SupportedContainers.Default)]
    public class ReceiveThreadInvoker : IReceiveThreadInvoker
    {
        private readonly IDIProvider mDIProvider;

        public ReceiveThreadInvoker(IDIProvider diProvider)
        {
            mDIProvider = diProvider;
        }

        public bool InvokeRequired(ProxyMessage proxyMessage)
        {
            if (proxyMessage is null)
            {
                throw new ArgumentNullException(nameof(proxyMessage));
            }

            // Services are fetched from the DI provider on each call rather than in the
            // constructor, so this singleton uses whatever instances are registered when a message
            // arrives.
            var serverObjectDictionary = mDIProvider.GetInstance<IServerObjectDictionary>();

            var remoteInst = serverObjectDictionary.Get(proxyMessage.RemoteId);

            if (remoteInst is ISynchronizeInvoke sync)
            {
                return sync.InvokeRequired;
            }

            // Unknown ids and targets without ISynchronizeInvoke run on the receiving thread.
            return false;
        }

        public void Invoke(Action action)
        {
            if (action is null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var runtime = mDIProvider.GetInstance<IRuntime>();

            runtime.MessageLoop.Invoke(action);
        }

        public T Invoke<T>(Func<T> method)
        {
            if (method is null)
            {
                throw new ArgumentNullException(nameof(method));
            }

            var runtime = mDIProvider.GetInstance<IRuntime>();

            // The generic overload carries the delegate's result back from the loop to the caller.
            return runtime.MessageLoop.Invoke<T>(method);
        }
    }
}
