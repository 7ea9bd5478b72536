/*
 * Values are set explicitly, so stored numbers stay stable if members are reordered.
 */
namespace Torrovio.Runtime.Core.Services
{
    public enum RuntimeStartingModes
    {
        Standard = 0,
        AgileDesktop = 1
    }
}
