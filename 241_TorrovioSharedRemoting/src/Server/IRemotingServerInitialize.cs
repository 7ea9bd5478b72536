/*
 * Sets up a server under the given server name.
 */
namespace Torrovio.Shared.Remoting.Server
{
    public interface IRemotingServerInitialize
    {
        void Initialize(string serverName);
    }
}
