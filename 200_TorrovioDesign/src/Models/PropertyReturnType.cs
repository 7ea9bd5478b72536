/*
 * Return value kinds; String is zero, the default for an unset field.
 */
namespace Torrovio.Design.Models
{
    /// <summary>
    /// The type of return value needed.
    /// </summary>
    public enum PropertyReturnType
    {
        String = 0,
        Number = 1,
    }
}
