namespace Torrovio.RaltaRix.Configuration
{
    /// <summary>
    /// Configuration model for Assisted Sign-On (ASO).
    /// </summary>
    public class AssistedSignOnModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether to show the sign-on dialog on application start.
        /// </summary>
        public bool AsoShowDialogOnStart { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether to store the password for automatic sign-on.
        /// </summary>
        public bool AsoStorePassword { get; set; }
        /// <summary>
        /// Gets or sets the file location where ASO information is stored.
        /// </summary>
        public string AsoFileLocation { get; set; }
    }
}
