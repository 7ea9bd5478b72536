/*
 * Empty message type whose only information is its own type.
 */
namespace Torrovio.Design.Messages
{
    public class CapabilityExecutionCanceledMessage
    {
        public CapabilityExecutionCanceledMessage()
        {
        }
    }
}
