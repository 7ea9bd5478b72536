namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///   An interface for committing additional behavior to be executed
    ///   on adapter design time.
    /// </summary>
    public interface IAdapterDesignerControlTab {
        /// <summary>
        ///   Provides text to display in the Adapter Designer tab associated
        ///   with this implementation of <see cref="IAdapterDesignerControlTab"/>.
        /// </summary>
        /// <param name="adapter">
        ///   The <see cref="IAdapter"/> being edited in the <see cref="AdapterDesigner"/>.
        /// </param>
        /// <returns>A <see cref="string"/> with the text to set on the tab.</returns>
        string GetTabText(IAdapter adapter);

        /// <summary>
        ///   Method invoked to allow for the set-up of custom behaviors to be executed upon
        ///   <see cref="IAdapter"/> design time on the instance of this interface.
        /// </summary>
        /// <param name="adapter">
        ///   The <see cref="IAdapter"/> being edited in the <see cref="AdapterDesigner"/>.
        /// </param>
        void Initialize(IAdapter adapter);
    }
}
