using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Options.Models
{
    /// <summary>
    /// A string names may not hold and the string that replaces it.
    /// </summary>
    public class InvalidCharacterModel : ModelBindableBase
    {
        private string mReplacement;

        public InvalidCharacterModel(string invalidCharacter, string replacement)
        {
            InvalidCharacter = invalidCharacter;
            mReplacement = replacement;
        }

        public string InvalidCharacter { get; }

        public string Replacement
        {
            get => mReplacement;
            set => SetProperty(ref mReplacement, value);
        }
    }
}
