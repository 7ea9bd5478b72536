using System.ComponentModel;

namespace Torrovio.Container.Design.Services
{
    /// <summary>
    /// Lets an adapter say for which controls the priority member finder evaluates the
    /// conditions of the recorders' control configuration.
    /// </summary>
    public interface IPriorityMemberFinderHelper
    {
        /// <summary>Whether the conditions are evaluated on <paramref name="control"/>.</summary>
        bool IsValidControl(IComponent control);
    }
}
