/*
 * Three-state event mask setting in which True and False override the zero-valued default.
 */
namespace RaltaRix.Adapters
{
    public enum MaskEventOption
    {
        Inherit  = 0, // Default
        True     = 1,
        False    = 2,
        Ignore   = Inherit // the name the events configuration editor uses: the control follows its type's settings
    }
}
