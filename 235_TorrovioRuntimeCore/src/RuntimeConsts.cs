/*
 * Shared string constants; ExternalShutdownService appends the process id to
 * TERMINATE_EVENT_PREFIX to name its terminate event.
 */
namespace Torrovio.Runtime.Core;

public static class RuntimeConsts
{
	public static readonly string TERMINATE_EVENT_PREFIX = "torrovio-runtime-";
	public static readonly string RUNTIME_EXE = "Torrovio.RobotRuntime.exe";
	public static readonly string RUNTIME_CITRIX_SIMULATED_SERVER_EVENT_NAME = "torrovio-runtime-citrix-simulated-server-event";
}
