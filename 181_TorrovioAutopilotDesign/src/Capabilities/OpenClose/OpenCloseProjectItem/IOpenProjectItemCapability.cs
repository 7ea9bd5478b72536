namespace Torrovio.Autopilot.Design.Capabilities.OpenClose.OpenCloseProjectItem;

public interface IOpenProjectItemCapability : ICapability, ICancelableAction
{
}
