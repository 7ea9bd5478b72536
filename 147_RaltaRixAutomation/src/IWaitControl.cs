/*
 * Control whose creation can be checked, or awaited for a given number of milliseconds.
 */
namespace RaltaRix.Automation
{
	public interface IWaitControl
	{
		bool IsCreated { get; }
		bool WaitForCreate(int milliseconds);
	}

}
