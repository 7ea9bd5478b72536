/*
 * Looks up the paths that hold templates of a given type.
 */
using System.Collections.Generic;

namespace Torrovio.Studio.Workspace.Templates
{
    public interface ITemplateLocationService
    {
        IEnumerable<string> GetTemplatePaths(TemplateType templateType);
    }
}
