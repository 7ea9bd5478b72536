/*
 * Enumerations for the overview models: the kinds of operation block, the two item kinds of the
 * event explorer, and link kinds that separate plain, loop and decision links.
 */
namespace Torrovio.ProjectOverview.Models
{
    /// <summary>
    /// Types of operations.
    /// </summary>
    public enum OperationType
    {
        /// <summary>
        /// Property is the zero value, so an OperationType that is never assigned reads as
        /// Property.
        /// </summary>
        Property,

        Method,

        Automation,

        ApplicationMethod,

        Event,

        ExitPoint,

        EntryPoint,

        Loop,

        Label,

        Jump,

        Proxy,

        Comparison,

        TryCatch,

        Switch,

        Wait,

        Other
    }

    /// <summary>
    /// Event type.
    /// </summary>
    public enum EventExplorerItemType
    {
        /// <summary>
        /// Folder.
        /// </summary>
        Folder,

        /// <summary>
        /// Event.
        /// </summary>
        Event
    }

    /// <summary>
    /// Used to differentiate similar links.
    /// </summary>
    public enum LinkType
    {
        /// <summary>
        /// A standard link.
        /// </summary>
        Simple,

        /// <summary>
        /// A Do-While loop.
        /// </summary>
        Iteration,

        /// <summary>
        /// A decision operation.
        /// </summary>
        Decision
    }
}
