/*
 * Holds a message type, its log text and a return status.
 */
namespace Torrovio.Shared.Remoting.Models
{
    public class LogObject
    {
        public string MessageType { get; set; }
        public string? LogData { get; set; }
        public string? ReturnInfoStatus { get; set; }
    }
}
