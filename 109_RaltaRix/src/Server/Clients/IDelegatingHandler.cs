/*
 * Exposes a System.Net.Http DelegatingHandler so it can be placed in an HTTP message handler
 * chain.
 */
using System.Net.Http;

namespace RaltaRix.Server.Clients
{
    public interface IDelegatingHandler
    {
        DelegatingHandler Handler { get; }
    }
}
