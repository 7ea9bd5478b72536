/*
 * Contract giving startup ids as one serialized string, optionally per context.
 */
namespace Torrovio.Runtime.Core.Services
{
    public interface IStartupIdSerializer
    {
        string GetSerializedStartupIds();
        string GetSerializedStartupIds(string contextId);
    }
}
