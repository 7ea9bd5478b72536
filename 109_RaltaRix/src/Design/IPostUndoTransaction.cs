/*
 * Transaction-level undo callback. The undo kind is nullable, and the full sequence of UndoInfo
 * entries is passed along with the single object and member.
 */
using System;
using System.Collections.Generic;
using SC = System.ComponentModel;
using RaltaRix.Design;

namespace RaltaRix.Design
{
    #region IPostUndoTransaction

    public interface IPostUndoTransaction
    {
        void OnUndoTransaction(object sender, object obj, SC.MemberDescriptor member, UndoType? undoType, IEnumerable<UndoInfo> transaction, IServiceProvider serviceProvider);
    }

    #endregion
}
