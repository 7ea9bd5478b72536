/*
 * Turns a message string into a reply string and also outputs a log object.
 */
using Torrovio.Shared.Remoting.Channels;
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Models;

namespace Torrovio.Shared.Remoting.Server
{
    public interface IDistributor
    {
        string Receive(string messageData, out LogObject logObject);
    }
}
