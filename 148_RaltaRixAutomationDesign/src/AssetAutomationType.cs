/*
 * Enumerations shared by the automation designer: asset automation kinds, designer shortcuts,
 * breakpoint and debug indicator styles, port styles and highlight roles. They carry no behavior
 * of their own.
 */
namespace RaltaRix.Automation.Design
{
    public enum AssetAutomationType
    {
        None,
        Property,
        Method
    }

    public enum AutomationShortcut
    {
        CreateComment,
        CreateEntryPoint,
        CreateExitPoint,
        CreateLabel,
        ArrangeBlocks
    }

    /// <summary>
    /// The style of a breakpoint on an automation link.
    /// </summary>
    public enum BreakpointStyle
    {
        Active,
        Disabled,
        None
    }

    /// <summary>
    /// Establishes the style of the connectable port for automation blocks.
    /// </summary>
    public enum ConnectionPortStyle
    {
        Execution,
        Data
    }

    /// <summary>
    /// The style of the debug indicator.
    /// </summary>
    public enum DebugIndicatorStyle
    {
        None,
        Current,
        Next
    }

    public enum HighlightType
    {
        None,
        Selected,
        Parent,
        /// <summary>
        /// TryBlock.HighlightLinks gives this role to every catch block reached from the selected
        /// try block.
        /// </summary>
        Child,
    }
}
