/*
 * Takes the design component's name and optional file information for saving, and also supplies
 * capability verbs.
 */
using Torrovio.Core.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.Save.SaveProjectItem;

public interface ISaveProjectItemCapability : ICapability, ICancelableAction, ICapabilityVerbProvider
{
    string DesignCompName { get; set; }
    FileInformation? DesignCompFileInformation { get; set; }
}
