namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///   Represents a multi-selectable context menu strip.
    /// </summary>
    public interface ISelectableContextMenuStrip {
        /// <summary>
        ///   Invoked when closing the menu strip.
        /// </summary>
        void OnClose();
    }
}
