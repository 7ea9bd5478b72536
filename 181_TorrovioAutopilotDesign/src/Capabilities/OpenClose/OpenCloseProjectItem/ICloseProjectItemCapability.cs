/*
 * Cancelable capability that takes the name of the designer to close.
 */
namespace Torrovio.Autopilot.Design.Capabilities.OpenClose.OpenCloseProjectItem;

public interface ICloseProjectItemCapability : ICapability, ICancelableAction
{
    string DesignerName { get; set; }
}
