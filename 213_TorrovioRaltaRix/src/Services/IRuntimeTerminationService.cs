/*
 * Declares shutdown behaviors and a Terminate call that takes a timeout.
 */
namespace Torrovio.RaltaRix.Services
{
    public enum ShutdownBehavior
	{
		Immediate,

		WaitForAutomations
	}

	public interface IRuntimeTerminationService
    {
        void Terminate(int timeout);
    }
}
