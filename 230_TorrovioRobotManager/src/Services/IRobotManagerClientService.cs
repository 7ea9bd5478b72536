using System.Net.Http;
using System.Threading;

namespace Torrovio.RobotManager.Services
{
    /// <summary>
    /// Sends client/robot-level requests to the robot manager by the name of their endpoint.
    /// </summary>
    public interface IRobotManagerClientService
    {
        /// <summary>
        /// The last response from the server (null until a request got one).
        /// </summary>
        RobotManagerResponse LastResponse { get; }

        /// <summary>
        /// Sends the request data as JSON to the endpoint of that name and returns the response JSON, or null.
        /// </summary>
        string SendRequest(object requestJson, string endpoint, HttpMethod method, CancellationToken cancellationToken, out string error);
    }
}
