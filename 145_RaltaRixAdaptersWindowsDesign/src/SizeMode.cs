namespace RaltaRix.Adapters.Windows.Design
{
    /// <summary>
    /// Defines the mode by which an image is resized in a window.
    /// </summary>
    public enum SizeMode
    {
        /// <summary>
        /// Specifies the image should be translated within a scrollable window.
        /// </summary>
        Scrollable,

        /// <summary>
        /// Specifies the image should be ratio stretched to fit its container.
        /// </summary>
        RatioStretch
    }
}
