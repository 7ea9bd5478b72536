/*
 * Interrupts execution at an interruptable, either by execution ID or at a specific link, and
 * handles unwinding and blocking waits per thread.
 */
using RaltaRix.Design;

namespace RaltaRix.Automation
{
	public interface IInterruptService
	{
		void Interrupt(IInterruptable interruptable, int executionId);
		void Interrupt(IInterruptable interruptable, int linkPartId, bool isEventLink, int executionArgsHashCode, bool isFirstLink, bool restrictStepInto);
		void Unwind(ComponentIdentity automationId, int linkPartId, int threadId);
		void EnterBlockingWait(int threadId);
		void ExitBlockingWait(int threadId);
	}
}
