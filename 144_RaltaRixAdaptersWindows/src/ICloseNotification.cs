/*
 * A callback interface for code that must react when a process is stopping.
 */
namespace RaltaRix.Adapters.Windows
{
	public interface ICloseNotification
	{
		void OnProcessStopping ();
	}
}
