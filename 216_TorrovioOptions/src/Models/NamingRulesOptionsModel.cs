using System.Collections.Generic;

namespace Torrovio.Options.Models
{
    /// <summary>
    /// The naming rules as the options page edits them.
    /// </summary>
    public class NamingRulesOptionsModel
    {
        public int MaxNameLength { get; set; }

        public List<InvalidCharacterModel> InvalidCharacters { get; set; } = new List<InvalidCharacterModel>();

        public List<TypePrefixModel> TypePrefixes { get; set; } = new List<TypePrefixModel>();
    }
}
