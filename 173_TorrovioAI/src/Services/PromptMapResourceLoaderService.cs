/*
 * Supplies the prompt map model by deserializing a JSON file embedded in this assembly; blank
 * content gives null instead of a model.
 */
using System.IO;
using Torrovio.AI.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.AI.Services;

/// <summary>
/// This is used by PromptMaps when Json config is in Torrovio.AI.PromptMapConfig.json
/// </summary>
[Service(typeof(IPromptMapLoaderService))]
public class PromptMapResourceLoaderService(ISerializerService serializerService) : IPromptMapLoaderService
{
    /// <summary>
    /// Manifest resource name looked up in the assembly of the runtime type.
    /// </summary>
    const string RESOURCE_NAME = "Torrovio.AI.PromptMapConfig.json";

    public PromptMapConfigModel GetModel()
    {
        var resourceContent = GetResourceContent();
        return string.IsNullOrWhiteSpace(resourceContent) ? null :
            serializerService.Deserialize<PromptMapConfigModel>(resourceContent);
    }

    /// <summary>
    /// Virtual so a subclass can supply the content another way; the default reads the whole
    /// resource as text.
    /// </summary>
    protected virtual string GetResourceContent()
    {
        using var stream = GetType().Assembly.GetManifestResourceStream(RESOURCE_NAME);
        using var textReader = new StreamReader(stream);
        var content = textReader.ReadToEnd();
        return content;
    }
}
