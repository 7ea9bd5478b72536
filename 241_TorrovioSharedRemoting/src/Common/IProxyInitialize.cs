/*
 * Sets up a proxy with its proxy id, remote id and client id.
 */
namespace Torrovio.Shared.Remoting.Common
{
    public interface IProxyInitialize
    {
        void Initialize(string proxyId, string remoteId, string clientId);
    }
}
