/*
 * Supplies the same two inputs the factory takes, for setting up a session after construction.
 */
namespace Torrovio.RASL.Design.Services;

using global::RaltaRix.Automation.Design.Services;

using Torrovio.RASL.Syntax;

public interface IAutomationCreationSessionInitialize {
	void Initialize(AutomationSyntax automationSyntax, IAutomationDesigner automationDesigner);
}
