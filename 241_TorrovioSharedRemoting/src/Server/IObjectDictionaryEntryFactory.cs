/*
 * Creates an entry pairing an object id with its instance.
 */
namespace Torrovio.Shared.Remoting.Server
{
    public interface IObjectDictionaryEntryFactory
    {
        IObjectDictionaryEntry CreateEntry(string objectId, object objectInstance);
    }
}
