/*
 * Loads and saves the automation designer options as one AutomationDesignerOptionsModel.
 */
using RaltaRix.Design;
using Torrovio.RaltaRix.Design.Models;

namespace Torrovio.RaltaRix.Design;

public interface IAutomationDesignerOptionsService
{
    AutomationDesignerOptionsModel GetModel();
    void Save(AutomationDesignerOptionsModel model);
}
