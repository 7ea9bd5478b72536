/*
 * Declares runtime start and stop notifications and a flag saying whether starting is allowed.
 */
namespace Torrovio.RaltaRix.Services
{
    public interface IRuntimeLifetimeManager
	{
		bool CanStartRuntime { get; }

		void SetRuntimeStarted();

		void SetRuntimeStopped();
	}
}
