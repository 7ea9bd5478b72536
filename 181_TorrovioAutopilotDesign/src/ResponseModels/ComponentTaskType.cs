/*
 * Names the kind of component a task targets: an application, an Excel connector or an automation.
 */
namespace Torrovio.Autopilot.Design.ResponseModels;

public enum ComponentTaskType
{
    Application,
    ExcelConnector,
    Automation
}
