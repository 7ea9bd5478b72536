using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// The name a template gives the file it makes: its main item's target name ("Automation.pAutomation"), which
    /// the new-file dialogs propose; null for a template that is not there.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class TemplateNameService : ITemplateNameService
    {
        private readonly ITemplateService mTemplateService;

        public TemplateNameService(ITemplateService templateService)
        {
            mTemplateService = templateService;
        }

        public string GetTemplateTargetName(string templateId)
        {
            return mTemplateService.GetTemplate(templateId)?.MainItem?.TargetName;
        }
    }
}
