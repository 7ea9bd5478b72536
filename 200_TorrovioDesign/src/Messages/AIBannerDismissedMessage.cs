/*
 * Message object that carries only a ComponentIdentity.
 */
using RaltaRix.Design;

namespace Torrovio.Design.Messages
{
    public class AIBannerDismissedMessage
    {
        public ComponentIdentity Id { get; set; }
    }
}
