namespace Torrovio.Design.UI.Controls
{
    /// <summary>
    /// Provides values for specifying the mode to use for syntax highlighting.
    /// </summary>
    public enum SyntaxMode
    {
        /// <summary>
        /// Specifies syntax highlighting for code
        /// </summary>
        CSharp,

        /// <summary>
        /// Specifies syntax highlighting for xml.
        /// </summary>
        Xml,

        /// <summary>
        /// Specifies syntax highlighting for json.
        /// </summary>
        Json,

        /// <summary>
        /// Specifies no syntax highlighting.
        /// </summary>
        Text
    }
}
