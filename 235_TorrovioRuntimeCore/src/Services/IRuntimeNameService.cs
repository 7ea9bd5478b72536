/*
 * Contract exposing a read-only display name for the runtime.
 */
namespace Torrovio.Runtime.Core.Services
{
    public interface IRuntimeNameService
    {
        string RuntimeFriendlyName { get; }
    }
}
