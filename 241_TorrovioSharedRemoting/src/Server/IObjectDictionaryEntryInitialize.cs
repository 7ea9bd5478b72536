/*
 * Sets the object id and instance of an entry.
 */
namespace Torrovio.Shared.Remoting.Server
{
    public interface IObjectDictionaryEntryInitialize
    {
        void Initialize(string objectId, object objectInstance);
    }
}
