/*
 * Three-value enum; None is first, so it is the default value.
 */
namespace Torrovio.Design.Services
{
    public enum ObjectExplorerSelection
    {
        None,
        Component,
        Dependency
    }
}
