/*
 * Extends IDesignerEventService with a count of open designers, the active designer's edit status,
 * and lifecycle events for opening, saving, closing, discarding, renaming and edit-status changes.
 */
#region Using directives

using System.ComponentModel.Design;
using VeracodeAttributes;

#endregion

namespace RaltaRix.Design
{
    #region IExtendedDesignerEventService

    /// <summary>
    /// This interface is used to expose new designer events.  Because
    /// some events may be designer-specific, this interface can be 
    /// used to attached to them.
    /// </summary>
    public interface IExtendedDesignerEventService : IDesignerEventService
    {
        int DesignerCount { get; }
        DesignerEditStatus ActiveDesignerEditStatus { get; }
        event DesignerEventHandler DesignerSaving;
        event DesignerEventHandler DesignerOpened;
        /// <summary>
        /// DesignerSaved uses DesignerEventExHandler while DesignerSaving uses
        /// DesignerEventHandler. Handlers for the two events therefore take different argument
        /// types.
        /// </summary>
        event DesignerEventExHandler DesignerSaved;
        event DesignerEventHandler DesignerClosing;
        event DesignerEventHandler DesignerClosed;
        event DesignerEventHandler DesignerChangesDiscarded;
        event DesignerRenamedEventHandler DesignerFileRenamed;
        event DesignerEditStatusChangedEventHandler DesignerEditStatusChanged;
    }

    #endregion
}
