namespace Torrovio.Autopilot.Design.Capabilities;

public interface IFuzzyMatchProjectItemWorkflow : IWorkflow
{
}
