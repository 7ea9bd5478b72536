/*
 * Classifies a window's original kind; OTHER is zero, the default value.
 */
namespace RaltaRix.Adapters.Windows.Reparenting
{
    public enum OriginalWindowType
    {
        OTHER,
        TOPLEVEL,
        POPUP
    }
}
