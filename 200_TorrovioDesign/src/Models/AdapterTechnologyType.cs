/*
 * Technology kinds an adapter can use; Windows is the zero default.
 */
namespace Torrovio.Design.Models
{
    /// <summary>The type of technology that an adapter uses.</summary>
    public enum AdapterTechnologyType
    {
        Windows = 0x00,
        Web = 0x01,
        Text = 0x02,
    }
}
