/*
 * Publishes a runtime debug message string.
 */
namespace RaltaRix.Services
{
	public interface IRuntimeDebugOutputService
	{
		void Publish(string message);
	}
}
