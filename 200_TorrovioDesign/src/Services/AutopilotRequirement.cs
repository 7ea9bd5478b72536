/*
 * Flag bits combine with |. All is 7 and covers only OpenProject, RobotManager and Designing, so
 * the bits from AnyCapability (8) through DesignState (1024) must be added explicitly.
 */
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
        All = OpenProject + RobotManager + Designing,
        AnyCapability = 8,
        Session = 16,
        LLM = 32,
        Syntellect = 64,
        LogicResult = 128,
        Normal = 256,
        ProjectOpen = 512,
        DesignState = 1024
    }
}
