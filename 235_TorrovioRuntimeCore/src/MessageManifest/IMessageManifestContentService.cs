/*
 * Contract for reading raw message manifest JSON, project-wide or per container.
 */
namespace Torrovio.Runtime.Core.MessageManifest
{
    public interface IMessageManifestContentService
    {
        string GetMessageManifestJson();

        string GetScopedMessageManifestJson(string containerId);
    }
}
