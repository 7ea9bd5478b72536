using Torrovio.Autopilot.Design.ResponseModels;

namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// A component type the autopilot works with, by its full type name, and the kind of task it makes.
/// </summary>
public class AutopilotEnabledTypeInfo
{
    public AutopilotEnabledTypeInfo(string fullyQualifiedType, ComponentTaskType taskType)
    {
        FullyQualifiedType = fullyQualifiedType;
        TaskType = taskType;
    }

    public string FullyQualifiedType { get; }

    public ComponentTaskType TaskType { get; }
}
