/*
 * Builds the list of templates for one template item type by merging workspace templates and
 * configured templates into a single list of view models, then marking favorites and the default
 * from the template configuration service. It also re-raises the template service's
 * TemplatesChanged event with itself as sender, so callers can reload through LoadModels. Dispose
 * detaches that subscription and drops the template service reference.
 */
using RaltaRix.Automation;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Design.Services
{
    [Service(typeof(ISelectTemplateModelLoaderService), ServiceType.Global, SupportedContainers.Studio)]
    public class SelectTemplateModelLoaderService : ISelectTemplateModelLoaderService, IDisposable
    {
        #region Events

        public event EventHandler TemplatesChanged;

        #endregion

        #region Fields

        private readonly ITemplateConfigService mTemplateConfigService;
        /// <summary>
        /// Not readonly because Dispose sets it to null once the TemplatesChanged handler is
        /// detached.
        /// </summary>
        private ITemplateService mTemplateService;


        #endregion

        public SelectTemplateModelLoaderService(ITemplateConfigService templateConfigService,
                                                ITemplateService templateService)
        {
            mTemplateConfigService = templateConfigService;
            mTemplateService = templateService;
            // Subscribing here makes this service forward every TemplatesChanged raised by the
            // template service until Dispose is called.
            mTemplateService.TemplatesChanged += OnTemplatesChanged;
        }

        #region ISelectTemplateModelLoaderService Members

        /// <summary>
        /// Builds a new list on every call, so earlier results are never updated in place.
        /// Workspace templates come first and get ShowTabs = Studio; configured templates follow
        /// with ShowTabs = Custom.
        /// </summary>
        public IEnumerable<SelectTemplateItemModel> LoadModels(TemplateItemType templateItemType)
        {
            var models = new List<SelectTemplateItemModel>();

            var workspaceTemplates = mTemplateService.GetWorkspaceTemplates(templateItemType);
            var userTemplates = mTemplateService.GetConfiguredTemplates(templateItemType);

            models.AddRange(workspaceTemplates.Select(template => new SelectTemplateItemModel(template)
            {
                ShowTabs = TemplateTab.Studio
            }));
            models.AddRange(userTemplates.Select(template => new SelectTemplateItemModel(template)
            {
                ShowTabs = TemplateTab.Custom
            }));

            // Favorites are checked per model by template id, so a template present in both
            // sources is marked favorite in both entries.
            foreach (var model in models)
            {
                if (mTemplateConfigService.IsFavorite(templateItemType, model.TemplateModel.Id))
                {
                    model.IsFavorite = true;
                }
            }

            string defaultTemplateId = mTemplateConfigService.GetDefault(templateItemType);
            // FirstOrDefault takes the first id match, so when the same id is in both sources only
            // the workspace entry is flagged default. An unknown or missing default id leaves
            // every model unflagged.
            SelectTemplateItemModel defaultTemplate = models.FirstOrDefault(t => t.TemplateModel.Id  == defaultTemplateId);

            if (defaultTemplate != null) 
            {
                defaultTemplate.IsDefault = true;
            }

            return models;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // The null check makes Dispose safe to call more than once; only the first call
            // unsubscribes.
            if (mTemplateService != null)
            {
                mTemplateService.TemplatesChanged -= OnTemplatesChanged;
                mTemplateService = null;
            }
        }

        #endregion

        private void OnTemplatesChanged(object sender, EventArgs e)
        {
            // Re-raised with this service as sender and empty args, so subscribers never see the
            // original sender or arguments.
            TemplatesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
