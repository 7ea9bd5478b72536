/*
 * Declares a named resource store. String, binary and object values are added, read and deleted by
 * name or cleared together, and Save writes them out; Path and AutoSave are exposed as properties.
 */
namespace Torrovio.Design.Services;

/// <summary>
/// A resource manager allows agents to read and write run-time 
/// information to an associated file. The file is intended
/// to be used and written by designer agents to save and read
/// information between design-time and run-time. For example,
/// a combo box designer can case the drop-down items to the
/// combo box's design component by writing the control's items to a 
/// resources file.
/// </summary>
public interface IResourceManager
{
    string Path { get; }

    bool AutoSave { get; }

    void Initialize(string uri, bool autoSave);

    void Add(string resourceName, string resourceValue);
    void AddBinary(string resourceName, byte[] resourceValue);
    void AddObject(string resourceName, object resourceValue);
    /// <summary>
    /// Delete returns a bool for the outcome, while the Add methods and Clear return nothing.
    /// </summary>
    bool Delete(string resourceName);
    void Clear();
    string Get(string resourceName);
    T Get<T>(string resourceName);
    byte[] GetBinary(string resourceName);
    object GetObject(string resourceName);
    void Save();
}
