/*
 * Decides whether a proxy message is redirected, and redirects its data, returning a string.
 */
using Torrovio.Shared.Remoting.Messages;

namespace Torrovio.Shared.Remoting.Server
{
    public interface IRedirectionService
    {
        bool   ShouldRedirect(IProxyMessage proxyMessage);
        string Redirect(IProxyMessage proxyMessage, string messageData);
    }
}
