/*
 * Declares extracting a string-to-string map from a template model.
 */
using System.Collections.Generic;

namespace Torrovio.Studio.Workspace.Templates
{
    public interface ITemplateTokenExtractor
    {
        IDictionary<string, string> Extract(TemplateModel template);

    }
}
