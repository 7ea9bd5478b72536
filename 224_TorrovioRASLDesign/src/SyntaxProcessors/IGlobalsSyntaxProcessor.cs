/*
 * A syntax processor for globals that also carries a settable ShouldSave flag.
 */
namespace Torrovio.RASL.Design.SyntaxProcessors;
using global::RaltaRix.Automation.Design;
using Torrovio.RASL.Syntax;

public interface IGlobalsSyntaxProcessor : ISyntaxProcessor {
	bool ShouldSave { get; set; }
}
