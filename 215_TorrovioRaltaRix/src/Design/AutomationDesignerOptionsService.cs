using Torrovio.RaltaRix.Design.Models;
using Torrovio.Shared;

namespace Torrovio.RaltaRix.Design;

/// <summary>
/// Reads and writes the automation designer options in the studio configuration.
/// </summary>
[Service(typeof(IAutomationDesignerOptionsService), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
public class AutomationDesignerOptionsService : IAutomationDesignerOptionsService
{
    private readonly IConfigurationService mConfigurationService;

    public AutomationDesignerOptionsService(IConfigurationService configurationService)
    {
        mConfigurationService = configurationService;
    }

    /// <summary>
    /// The stored options, or the defaults when none are stored yet.
    /// </summary>
    public AutomationDesignerOptionsModel GetModel()
    {
        if (!mConfigurationService.Load<AutomationDesignerOptionsModel>(AutomationDesignerOptionsModel.SECTION_NAME, out var model) || model == null)
        {
            model = new AutomationDesignerOptionsModel();
        }
        return model;
    }

    public void Save(AutomationDesignerOptionsModel model)
    {
        mConfigurationService.Save(model);
    }
}
