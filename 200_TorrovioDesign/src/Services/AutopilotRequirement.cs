namespace Torrovio.Design.Services
{
    using System;

    /// <summary>Indicates the required conditions before enabling AI-specific command in Designer Studio.</summary>
    [Flags]
    public enum AutopilotRequirement
    {
        None = 0,
        OpenProject = 1,
        RobotManager = 2,
        Designing = 4,
        All = OpenProject + RobotManager + Designing
    }
}
