/*
 * Lists three products as enum values numbered 0, 1 and 2 in order.
 */
namespace Torrovio.IPC.Services
{
	public enum TorrovioProduct
	{
		NativeFoundation,
		RoboticsRuntime,
		RoboticsUpdater
	}
}
