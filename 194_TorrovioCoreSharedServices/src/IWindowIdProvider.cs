/*
 * Exposes a read-only string identifier for a window.
 */
namespace Torrovio.Core.Shared.Services
{
    public interface IWindowIdProvider
    {
        string WindowId { get; }
    }
}
