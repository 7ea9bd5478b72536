/*
 * Manages Citrix listeners by context id: it starts connections toward the server or client, waits
 * until connected, looks up listeners, and stops them.
 */
using Torrovio.RaltaRix.Citrix;

namespace Torrovio.Citrix.Services
{
    public interface ICitrixConnectionManagerService
    {
        ICitrixListener GetCitrixListener(string contextId);
        bool WaitForConnected(string contextId);
        void StartConnectionToServer(CitrixContextData contextData);
        void StartConnectionToClient(CitrixContextData contextData);
        void StopAllCitrixConnections();
        void StopCitrixConnection(string contextId);
        void StopRemoteListeners();
    }
}
