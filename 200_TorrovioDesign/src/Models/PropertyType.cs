/*
 * Kinds of property being retrieved; InnerText is the zero default.
 */
namespace Torrovio.Design.Models
{
    /// <summary>
    /// The type of property being retrieved.
    /// </summary>
    public enum PropertyType
    {
        InnerText = 0,
        Text = 1,
        HtmlId = 2
    }

}
