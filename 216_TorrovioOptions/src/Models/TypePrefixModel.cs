using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Options.Models
{
    /// <summary>
    /// The prefix of the names given to components of a type.
    /// </summary>
    public class TypePrefixModel : ModelBindableBase
    {
        private string mPrefix;

        public TypePrefixModel(string typeName, string prefix)
        {
            TypeName = typeName;
            mPrefix = prefix;
        }

        public string TypeName { get; }

        public string Prefix
        {
            get => mPrefix;
            set => SetProperty(ref mPrefix, value);
        }
    }
}
