/*
 * Builds a session for one automation syntax, bound to the designer that receives its blocks.
 */
namespace Torrovio.RASL.Design.Services;

using global::RaltaRix.Automation.Design.Services;

using Torrovio.RASL.Syntax;

public interface IAutomationCreationSessionFactory {
	IAutomationCreationSession Create(AutomationSyntax automationSyntax, IAutomationDesigner automationDesigner);
}
