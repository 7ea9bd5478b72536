namespace Torrovio.Studio.Shared.Models
{
    /// <summary>
    /// The kind of one item of a template.
    /// </summary>
    public enum TemplateItemType
    {
        /// <summary>
        /// Unknown is the default value of zero.
        /// </summary>
        Unknown,
        Launcher,
        CustomFile
    }
}
