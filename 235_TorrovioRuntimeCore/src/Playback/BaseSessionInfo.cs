/*
 * Base for session info types, carrying an automation identity and a session id.
 */
using RaltaRix.Design;

namespace Torrovio.Runtime.Core.Playback
{
    public abstract class BaseSessionInfo
    {
        public ComponentIdentity AutomationId { get; set; }
        public string SessionId { get; set; }
    }
}
