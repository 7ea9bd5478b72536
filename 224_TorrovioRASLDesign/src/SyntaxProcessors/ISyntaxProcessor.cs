/*
 * HandlesSyntax picks the processor for a node, and ProcessSyntax then builds its block, which may
 * be null.
 */
namespace Torrovio.RASL.Design.SyntaxProcessors;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.RASL.Syntax;

public interface ISyntaxProcessor {

	bool HandlesSyntax(Syntax syntax);

	IConnectionBlock? ProcessSyntax(Syntax syntax);

	void ResumeProcessing(IConnectionBlock block, FunctionSyntax functionSyntax);
}
