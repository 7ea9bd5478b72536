namespace Torrovio.RpaService.Tools
{
    /// <summary>
    /// An application of an assisted sign-on credential group.
    /// </summary>
    public class CredentialApplication
    {
        /// <summary>
        /// The application key.
        /// </summary>
        public string Name { get; set; }

        public string Category { get; set; }

        /// <summary>
        /// Whether the application signs on with a domain.
        /// </summary>
        public bool RequiresDomain { get; set; }

        /// <summary>
        /// Whether the application is loaded in the current credential list.
        /// </summary>
        public bool Loaded { get; set; }
    }
}
