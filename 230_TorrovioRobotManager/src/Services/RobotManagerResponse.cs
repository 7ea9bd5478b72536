using Torrovio.Core;

namespace Torrovio.RobotManager.Services
{
    /// <summary>
    /// A response of the robot manager: its content and its status code.
    /// </summary>
    public class RobotManagerResponse
    {
        /// <summary>
        /// The content of the response (JSON), if it could be read.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// The status code of the response.
        /// </summary>
        public ServerStatusCode StatusCode { get; set; }
    }
}
