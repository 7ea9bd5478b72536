using System;
using System.Collections.Generic;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// The templates of the studio: those of the workspace and those the user configured.
    /// </summary>
    public interface ITemplateService
    {
        /// <summary>
        /// Raised when the templates change (one added, saved or removed).
        /// </summary>
        event EventHandler TemplatesChanged;

        /// <summary>
        /// Gets the workspace's templates whose main item is of the given type.
        /// </summary>
        IEnumerable<TemplateModel> GetWorkspaceTemplates(TemplateItemType templateItemType);

        /// <summary>
        /// Gets the templates of the user's configured save locations whose main item is of the given type.
        /// </summary>
        IEnumerable<TemplateModel> GetConfiguredTemplates(TemplateItemType templateItemType);

        /// <summary>
        /// Gets the workspace's templates of the given type.
        /// </summary>
        IEnumerable<TemplateModel> GetWorkspaceTemplates(TemplateType type);

        /// <summary>
        /// Gets the default workspace template of the given type.
        /// </summary>
        TemplateModel GetDefaultWorkspaceTemplate(TemplateType type);

        /// <summary>
        /// Gets the template of the given id, or null.
        /// </summary>
        TemplateModel GetTemplate(string id);

        /// <summary>
        /// Gets the workspace's wizard template (the one an application is added with), or null.
        /// </summary>
        TemplateModel GetWorkspaceWizardTemplate();
    }
}
