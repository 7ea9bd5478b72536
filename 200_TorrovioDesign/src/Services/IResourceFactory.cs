/*
 * Declares creating an IResourceManager for a uri and a name, with flags for creating it when
 * missing and for auto-save.
 */
namespace Torrovio.Design.Services;

public interface IResourceFactory
{
    IResourceManager CreateResources(string uri, string name, bool createIfMissing, bool autoSave);
}
