/*
 * Turns a design automation document back into AutomationSyntax. The second overload also returns
 * the ISyntaxCreationSession it used, so callers can look up the syntax made for each block.
 */
namespace Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;

using global::RaltaRix.Automation.Design;
using global::RaltaRix.Automation.Design.Services;

using Torrovio.RASL.Design.BlockSyntaxCreators;
using Torrovio.RASL.Design.SyntaxProcessors;


public interface IAutomationSyntaxCreator {

	AutomationSyntax CreateSyntax(IDesignAutomationDocument automationDocument);

	AutomationSyntax CreateSyntax(IDesignAutomationDocument automationDocument, out ISyntaxCreationSession session);
}
