/*
 * Undo callback that receives the sender, the affected object, its member descriptor, the UndoType
 * and a service provider.
 */
using System;
using SC = System.ComponentModel;
using RaltaRix.Design;

namespace RaltaRix.Design
{
    #region IPostUndo

    public interface IPostUndo
    {
        void OnUndo(object sender, object obj, SC.MemberDescriptor member, UndoType undoType, IServiceProvider serviceProvider);
    }

    #endregion

    #region UndoType

    /// <summary>
    /// Kinds of undo passed to OnUndo; PropertyChange has the value 0.
    /// </summary>
    public enum UndoType { PropertyChange, FullRestore, RemoveObject, AddObject }

    #endregion
}
