namespace Torrovio.Autopilot.Design.Capabilities.Save;

public interface ISaveDirtyDesignerWorkflow : IWorkflow
{
}
