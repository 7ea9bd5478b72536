/*
 * None, the zero default, keeps string comparisons case-sensitive; IgnoreCase relaxes them.
 */
namespace Torrovio.Design.CompareOperators
{
    public enum CompareOptions
    {
        None = 0,
        IgnoreCase
    }
}
