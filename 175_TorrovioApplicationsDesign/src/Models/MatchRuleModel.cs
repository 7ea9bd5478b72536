using RaltaRix.Adapters;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Applications.Design.Models
{
    /// <summary>
    /// Definition of a match rule presented by the editor.
    /// </summary>
    public class MatchRuleModel : ModelBindableBase
    {
        /// <summary>
        /// Gets or sets matched flag.
        /// </summary>
        public bool Matched { get; set; }

        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets property value.
        /// </summary>
        public IMatchRule MatchRule { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the match rule can be deleted.
        /// </summary>
        public bool CanDelete { get; set; }
    }
}
