// Stands in for Microsoft.Identity.Client.Desktop.dll: the builder extension that asks MSAL to sign in through the
// Windows authentication broker (WAM). The broker is a Windows component; where it is absent, as here, MSAL signs
// in through the browser, so the builder is returned as it is.
using Microsoft.Identity.Client;

namespace Microsoft.Identity.Client.Desktop
{
    public static class DesktopExtensions
    {
        public static PublicClientApplicationBuilder WithBroker(this PublicClientApplicationBuilder builder, BrokerOptions brokerOptions)
        {
            return builder;
        }
    }
}
