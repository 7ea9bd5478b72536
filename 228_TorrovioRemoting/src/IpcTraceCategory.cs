/*
 * Holds the trace category names passed to IPC diagnostic tracing.
 */
namespace Torrovio.Remoting
{
	public class IpcTraceCategory
	{
    public const string EVENT_PROCESSING = "IPC Event Processing";
    public const string METHOD_INVOKE = "IPC Method Invoke";
	}
}
