/*
 * Declares an AI server contract: connect to an endpoint, build its completion URL, and supply an
 * HTTP client.
 */
namespace Torrovio.RobotManager.Services
{
    public interface IRobotManagerAIService
    {
        bool ConnectToAIServer(string endPoint, bool showMessage, out string message);
        string GetAICompletionUrl(string endPoint);
        System.Net.Http.HttpClient GetAIClient();
    }
}
