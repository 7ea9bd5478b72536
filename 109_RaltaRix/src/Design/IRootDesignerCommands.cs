/*
 * Pairs a support check with execution for commands identified by unsigned numeric ids.
 */
using VeracodeAttributes;

namespace RaltaRix.Design
{
    #region IRootDesignerCommands

    public interface IRootDesignerCommands
    {
        bool SupportsCommand( uint commandId );
        void ExecuteCommand( uint commandId );
    }

    #endregion
}
