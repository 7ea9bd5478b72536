namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///   Representest a service for managing undo operations.
    /// </summary>
    public interface IUndoTransactionService {
        /// <summary>
        ///   Occurs when undo transactions have been completed.
        /// </summary>
        event UndoTransactionEventHandler UndoCompleted;
    }
}
