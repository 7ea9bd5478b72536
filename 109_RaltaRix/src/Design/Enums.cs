/*
 * Plain enumerations shared by the design layer: offset anchors, project descriptor kinds, shell
 * contexts, call synchronicity, target environments and target framework versions. Members without
 * an explicit value are numbered from zero in declaration order. Inserting or reordering a member
 * therefore changes the integer of every member after it.
 */
using System.ComponentModel;

namespace RaltaRix.Design
{
    #region OffsetStartingPoint

    public enum OffsetStartingPoint { UpperLeft, UpperRight, LowerLeft, LowerRight, Below }

    #endregion

    #region ProjectDescriptorType

    public enum ProjectDescriptorType { Present, ContainsAdapters }

    #endregion

    #region ShellContext

    public enum ShellContext
    {
        RaltaRix,
        RaltaRixDesign,
        Designer,
        AutomationDesigner,
        Debugging,
        RaltaRixDebugging,
        Building,
        Solution,
        Any,
        AnyRaltaRix,
        ProjectFolder,
        ProjectFolderDC,
        Project,
        Folder,
        FolderExpressTranslator,
        FolderPublicAutomations,
        Reference,
        DesignComponent,
        DesignComponentRun,
        File,
        Server
    }

    #endregion

    #region Synchronicity

    public enum Synchronicity { DefaultSynchronous, DefaultAsynchronous, Synchronous, Asynchronous, UIThread, Automatic, Studio }

    #endregion

    #region TargetEnvironment

    /// <summary>
    /// NoDriver starts at 1, so Branded is 2 and so on up to Server at 7. No member has the value
    /// 0, so default(TargetEnvironment) names no member.
    /// </summary>
    public enum TargetEnvironment { NoDriver = 1, Branded, Driver, Design, Runtime, Web, Server }

    #endregion

    #region TargetFramework

    /// <summary>
    /// The TypeConverter attribute makes TypeDescriptor.GetConverter return
    /// TargetFrameworkConverter for this enum. Each member is tagged with a version string, such as
    /// v4.7.2, and a display text.
    /// </summary>
    [TypeConverter(typeof(TargetFrameworkConverter))]
    public enum TargetFramework
    {
        [ExtendedDescription("v4.6.1", ".NET Framework 4.6.1")]
        v461,
        [ExtendedDescription("v4.6.2", ".NET Framework 4.6.2")]
        v462,
        [ExtendedDescription("v4.7", ".NET Framework 4.7")]
        v47,
        [ExtendedDescription("v4.7.1", ".NET Framework 4.7.1")]
        v471,
        [ExtendedDescription("v4.7.2", ".NET Framework 4.7.2")]
        v472,
        [ExtendedDescription("v4.8", ".NET Framework 4.8")]
        v48
    }

    #endregion
}
