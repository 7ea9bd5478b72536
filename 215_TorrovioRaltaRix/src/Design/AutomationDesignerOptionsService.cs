using System;
using RaltaRix.Automation.Design.Services;
using Torrovio.RaltaRix.Design.Models;
using Torrovio.Shared;

namespace Torrovio.RaltaRix.Design;

/// <summary>
/// Reads and writes the automation designer options in the studio configuration; saved options are told to the
/// automation designers (one instance answers both interfaces).
/// </summary>
[Service(typeof(IAutomationDesignerOptionsService), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
[Service(typeof(IAutomationDesignerOptionsChangeNotifier), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
public class AutomationDesignerOptionsService : IAutomationDesignerOptionsService, IAutomationDesignerOptionsChangeNotifier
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

    public event EventHandler DesignerOptionsChanged;

    public void Save(AutomationDesignerOptionsModel model)
    {
        mConfigurationService.Save(model);
        DesignerOptionsChanged?.Invoke(this, EventArgs.Empty);
    }
}
