/*
 * Selects a tab by index with a timeout.
 */
namespace RaltaRix.Adapters.Targets
{
    public interface ISynchronousTabStripTarget
    {
        void SetSelectedIndex(int tabIndex, int timeout);
    }
}
