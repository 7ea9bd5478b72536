/*
 * A template properties extension that normalises the dll_path replacement. It unescapes the
 * value, escapes it again, and returns an override only when the result differs from the input.
 */
using System.Collections.Generic;
using Torrovio.Applications.Shared.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Applications.Text.Design.Wizard;

public class TextTemplateExtension : ITemplatePropertiesExtension
{

    private readonly ITemplatePropertiesPathEscapingService mTemplatePropertiesPathEscapingService;

    public TextTemplateExtension(IDIProvider diProvider)
    {
        mTemplatePropertiesPathEscapingService = diProvider.GetInstance<ITemplatePropertiesPathEscapingService>();
    }
    
    public IDictionary<string, string?>? GetValues(string? designerType,
        IReadOnlyDictionary<string, string?> replacements)
    {
        // With no dll_path key the result is null rather than an empty dictionary.
        if (!replacements.TryGetValue("dll_path", out string? dllPath))
        {
            return null;
        }

        var unescapedPath = mTemplatePropertiesPathEscapingService.Unescape(dllPath);

        var result = new Dictionary<string, string?>();

        // This round trip makes a value that is already escaped come back unchanged. In that case
        // the method returns an empty dictionary.
        var escapedPath = mTemplatePropertiesPathEscapingService.Escape(unescapedPath);

        if (escapedPath != dllPath)
        {
            result.Add("dll_path", escapedPath);
        }

        return result;
    }
}
