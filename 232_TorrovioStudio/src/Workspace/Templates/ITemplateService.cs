using System.Collections.Generic;

namespace Torrovio.Studio.Workspace.Templates
{
    /// <summary>
    /// Templae service
    /// </summary>
    public interface ITemplateService
    {
        /// <summary>
        /// Get default template.
        /// </summary>
        /// <param name="type">Type</param>
        TemplateModel GetDefaultWorkspaceTemplate(TemplateType type);

        /// <summary>
        /// Gets application templates.
        /// </summary>
        /// <param name="type">Type</param>
        IEnumerable<TemplateModel> GetWorkspaceTemplates(TemplateType type);

        /// <summary>
        /// Gets workspace wizard template
        /// </summary>
        TemplateModel GetWorkspaceWizardTemplate();
    }
}
