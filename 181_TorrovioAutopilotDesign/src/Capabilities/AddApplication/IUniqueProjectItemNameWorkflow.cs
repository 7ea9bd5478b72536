namespace Torrovio.Autopilot.Design.Capabilities.AddApplication;

public interface IUniqueProjectItemNameWorkflow : IBaseUniqueItemNameWorkflow
{
}
