/*
 * Something that is waiting and can be told to stop waiting.
 */
namespace RaltaRix.Automation
{
	public interface ICancelableWait
	{
		void CancelWait();
	}
}
