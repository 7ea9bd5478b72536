namespace Torrovio.Applications.Design.Models
{
    /// <summary>
    /// Model passed between the editor and the webbrowser container. 
    /// </summary>
    public class MatchStatesEditorResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether the editor was closed via cancel or ok
        /// </summary>
        public bool Canceled { get; set; } = true;

        /// <summary>
        /// Gets or sets the match state string coming from the editor
        /// </summary>
        public string MatchStates { get; set; }
    }
}
