/*
 * An ISynchronizeInvoke that also exposes a native handle.
 */
namespace RaltaRix.Adapters.Windows
{
	public interface IInvocationThread : System.ComponentModel.ISynchronizeInvoke
	{
        nint Handle { get; }
	}
}
