/*
 * Creates adapter controls for a Computer Use session and reports success as a bool.
 */
namespace Torrovio.Autopilot.Design.Capabilities.Automate;

public interface IAdapterControlCreator
{
    bool CreateAdapterControls(IComputerUseSession session);
}
