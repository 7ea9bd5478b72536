/*
 * Menu bar target that clicks a menu item identified by a path string.
 */
namespace RaltaRix.Adapters.Targets
{
    public interface IMenuBarTarget : IControlTarget
    {
        void PerformClickByPath(string path);
    }
}
