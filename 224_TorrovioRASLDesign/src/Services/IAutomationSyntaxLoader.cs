/*
 * Reads AutomationSyntax from a file path; throwOnError, true by default, decides whether errors
 * throw.
 */
namespace Torrovio.RASL.Design.Services;

using global::RaltaRix.Automation.Design;
using Torrovio.RASL.Syntax;

public interface IAutomationSyntaxLoader {

	AutomationSyntax LoadSyntax(string filePath, bool throwOnError = true);
}
