/*
 * Hands out a new proxy id string on each call.
 */
namespace Torrovio.Shared.Remoting.Client
{
    public interface IProxyIdGenerator
    {
        string GetNextId();
    }
}
