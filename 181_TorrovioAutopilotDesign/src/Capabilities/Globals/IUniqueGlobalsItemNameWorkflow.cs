namespace Torrovio.Autopilot.Design.Capabilities.Globals;

public interface IUniqueGlobalsItemNameWorkflow : IBaseUniqueItemNameWorkflow
{
}
