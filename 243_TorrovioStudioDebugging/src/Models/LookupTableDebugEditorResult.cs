using RaltaRix.Controls;

namespace Torrovio.Studio.Debugging.Models
{
    /// <summary>
    /// What the lookup table debug editor hands back: the edited table and whether to apply it.
    /// </summary>
    public class LookupTableDebugEditorResult
    {
        /// <summary>
        /// Gets or sets the edited lookup table (null when the editor was cancelled).
        /// </summary>
        public LookupTable Table { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the changes are applied (submitted, not cancelled).
        /// </summary>
        public bool ApplyChange { get; set; }
    }
}
