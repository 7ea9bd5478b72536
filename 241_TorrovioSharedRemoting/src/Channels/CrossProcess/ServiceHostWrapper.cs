/*
 * Adapts a WCF ServiceHost to IServiceHost so the factory's hosts can be opened and closed through
 * the interface; either Close overload closes the host once and then drops the reference, so any
 * later close does nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;

namespace Torrovio.Shared.Remoting.Channels.CrossProcess
{
    [ExcludeFromCodeCoverage]
    public class ServiceHostWrapper : IServiceHost
    {
        private ServiceHost mServiceHost;

        public ServiceHostWrapper(ServiceHost serviceHost)
        {
            mServiceHost = serviceHost ?? throw new ArgumentNullException(nameof(serviceHost));
        }

        public void Open()
        {
            mServiceHost.Open();
        }

        public void Close()
        {
            // Close is not thread safe...

            if(mServiceHost != null)
            {
                // Without a timeout argument, WCF's default close timeout applies.
                mServiceHost.Close();
                mServiceHost = null;
            }
        }

        public void Close(TimeSpan timeout)
        {
            // Close is not thread safe...

            if(mServiceHost != null)
            {
                mServiceHost.Close(timeout);
                mServiceHost = null;
            }
        }
    }
}
