/*
 * Hands creation sessions to a queue that runs them later rather than at the point of the call.
 */
namespace Torrovio.RASL.Design.Services;

public interface IAutomationCreationSessionQueue {
	/// <summary>
	/// Queues the session for automatic execution. If the session is already queued or executing,
	/// the call is ignored.
	/// </summary>
	/// <param name="session">The session to queue.</param>
	void QueueSession(IAutomationCreationSession session);
}
