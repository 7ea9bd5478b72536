namespace RaltaRix.Adapters.Design {
    /// <summary>
    /// Provides an interface for extended match rule and decorator types.
    /// </summary>
    public interface IQueryEditorWindowService {
        /// <summary>
        /// Shows the query editor window.
        /// </summary>
        /// <param name="matchControl">The match control.</param>
        string ShowQueryEditor(MatchControl matchControl);
    }
}
