namespace Torrovio.Core.Shared.Utils
{
    /// <summary>
    /// One entry of a file dialog's filter: a description and its patterns ("*.bat;*.cmd").
    /// </summary>
    public class FileBrowseFilter
    {
        public FileBrowseFilter(string description, string pattern)
        {
            Description = description;
            Pattern = pattern;
        }

        /// <summary>
        /// A filter given by its pattern alone, which is also its description.
        /// </summary>
        public FileBrowseFilter(string pattern) : this(pattern, pattern)
        {
        }

        public string Description { get; }

        public string Pattern { get; }

        /// <summary>
        /// The entry in the form a file dialog's Filter takes: "description|pattern".
        /// </summary>
        public override string ToString()
        {
            return $"{Description}|{Pattern}";
        }
    }
}
