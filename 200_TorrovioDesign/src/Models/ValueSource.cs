/*
 * A property value comes from a Constant (0, the default) or a Parameter.
 */
namespace Torrovio.Design.Models
{
    /// <summary>The source for a property's value.</summary>
    public enum ValueSource
    {
        Constant,
        Parameter
    }
}
