/*
 * Declares a store of named resources that holds values as strings, byte arrays or objects, with
 * members to add, read, delete, clear and save them. Initialize takes a URI and an auto-save flag,
 * and Path and AutoSave expose read-only settings.
 */
namespace Torrovio.Studio.Shared
{
    public interface IResourceManager
    {
        string Path { get; }
        bool AutoSave { get; }

        void Initialize(string uri, bool autoSave);

        void Add(string resourceName, string resourceValue);

        void AddBinary(string resourceName, byte[] resourceValue);

        void AddObject(string resourceName, object resourceValue);

        bool Delete(string resourceName);

        void Clear();

        string Get(string resourceName);

        /// <summary>
        /// Generic read that returns the named resource as the caller's chosen type.
        /// </summary>
        T Get<T>(string resourceName);

        byte[] GetBinary(string resourceName);

        object GetObject(string resourceName);

        void Save();
    }
}
