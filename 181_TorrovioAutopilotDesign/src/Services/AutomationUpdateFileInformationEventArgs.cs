/*
 * Event arguments that add an AutomationUpdateType to the file information carried by
 * FileInformationEventArgs.
 */
using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Autopilot.Design.Services;

public class AutomationUpdateFileInformationEventArgs(AutomationUpdateType type, FileInformation fileInfo) : FileInformationEventArgs(fileInfo)
{
	public AutomationUpdateType Type { get; } = type;
}
