/*
 * Wraps managed or COM UI Automation elements as UIElement models, optionally with their
 * hierarchy.
 */
namespace Torrovio.RASL.Design.Recording.Services;

using System.Windows.Automation;
using Torrovio.RASL.Design.Recording.Models;
using UIAutomationClient;

public interface IUIElementFactory
{
    UIElement Create(AutomationElement element, bool addHierarchy = true);

    UIElement CreateCom(IUIAutomation comAutomation, IUIAutomationElement element, bool addHierarchy = true);
}
