/*
 * Builds the locals section of the syntax from an automator.
 */
namespace Torrovio.RASL.Design.Services;
using global::RaltaRix.Automation;
using Torrovio.RASL.Syntax;

public interface ILocalsSyntaxCreator {
	LocalsSyntax Create(IAutomator automator);
}
