/*
 * Keeps at most one AssemblyResolve handler attached to the current AppDomain. The field records
 * the attached delegate so that Unsubscribe detaches exactly that one. Both methods take the same
 * lock, so the field and the event registration always change together.
 */
using System;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Core.AssemblyServices
{
    [RaltaRix.Service(typeof(IAssemblyResolveSubscriptionService), RaltaRix.ServiceType.Singleton, RaltaRix.SupportedContainers.All)]
    public class AssemblyResolveSubscriptionService : IAssemblyResolveSubscriptionService
    {
        readonly object mAssemblyResolverRegistrationLock = new object();

        private ResolveEventHandler mRegisteredHandler;

        public void Dispose()
        {
            Unsubscribe();
        }

        public bool Subscribe(ResolveEventHandler resolveEventHandler)
        {
            lock (mAssemblyResolverRegistrationLock)
            {
                // A second Subscribe, even with a different handler, returns false and attaches
                // nothing until Unsubscribe runs.
                if (mRegisteredHandler != null)
                {
                    return false; //there is already an assembly resolver registered
                }
                mRegisteredHandler = resolveEventHandler;
                AppDomain.CurrentDomain.AssemblyResolve += resolveEventHandler;
                return true;
            }
        }

        public void Unsubscribe()
        {
            lock (mAssemblyResolverRegistrationLock)
            {
                // A repeated Unsubscribe or Dispose finds no handler and returns without doing
                // anything.
                if (mRegisteredHandler == null)
                {
                    return;
                }
                AppDomain.CurrentDomain.AssemblyResolve -= mRegisteredHandler;
                mRegisteredHandler = null;
            }
        }
    }
}
