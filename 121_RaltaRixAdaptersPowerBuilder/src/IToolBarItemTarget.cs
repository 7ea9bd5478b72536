/*
 * Contract for a toolbar button target that exposes two integer identifiers, a group id and a menu
 * id, which the toolbar match rules capture and compare.
 */
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.PowerBuilder
{
    [NormalizedEventsName("Tool Bar Button")]
    public interface IToolBarItemTarget : IControlTarget
    {
        /// <summary>
        /// Unique group identifier associated with the toolbar item.
        /// </summary>
        int GroupId { get; }

        /// <summary>
        /// Menu identifier associated with the toolbar item.
        /// </summary>
        int MenuId { get; }
    }
}
