using System;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Design;

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// Tells the handlers of <see cref="IUndoTransactionService.UndoCompleted"/> what an undo transaction restored.
    /// </summary>
    public class UndoTransactionEventArgs : EventArgs
    {
        public UndoTransactionEventArgs(object obj, MemberDescriptor member, UndoType? undoType, IEnumerable<UndoInfo> transaction)
        {
            Object = obj;
            Member = member;
            UndoType = undoType;
            Transaction = transaction;
        }

        public object Object { get; private set; }
        public MemberDescriptor Member { get; private set; }
        public UndoType? UndoType { get; private set; }
        public IEnumerable<UndoInfo> Transaction { get; private set; }
    }
}
